using System.ComponentModel;
using Eltador.Cad.Documents;

namespace Eltador.Renderer;

public interface IRendererActiveDocumentObserver : INotifyPropertyChanged
{
	/// <summary>
	/// Null when no document is active. Check IsSourceAccessible before touching the document.
	/// </summary>
	ICadDocument? Source { get; }

	/// <summary>
	/// After <see cref="Source"/>'s update interlocking lock state has been observed and merged into a boolean value:
	/// true: Indicates an associated document that can be directly accessed.
	/// false: Indicates an associated document that can't be directly accessed or a document that no longer
	/// exists (e.g. because it has been closed)
	/// null: Indicates uncertainty, e.g. because a document isn't recognized as open but can't be
	/// proven closed because it hasn't been initialized yet.
	/// </summary>
	bool? IsSourceAccessible { get; }
}
