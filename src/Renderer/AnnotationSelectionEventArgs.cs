/*
 * Selection event arguments that also carry the id of the annotation whose selection status
 * changed.
 */
using Eltador.RendererApi;

namespace Eltador.Renderer
{
	public class AnnotationSelectionEventArgs : SelectionEventArgs
	{
		public AnnotationSelectionEventArgs(int annotationId, SelectionStatusChange statusChange)
			: base(statusChange)
		{
			AnnotationId = annotationId;
		}

		public int AnnotationId { get; }
	}
}
