/*
 * Event data carrying the CAD document that a document change refers to.
 */
using Eltador.Cad.Documents;
using System;

namespace Eltador.Renderer
{
	public sealed class DocumentChangedEventArgs : EventArgs
	{
		public ICadDocument Document { get; }

		public DocumentChangedEventArgs(ICadDocument document)
		{
			Document = document;
		}
	}
}
