using System;
using System.ComponentModel;
using Eltador.RendererApi;
using Eltador.Renderer;

namespace Eltador.Renderer
{
    /// <summary>
    /// Tracks the hovered and selected items, either instances or annotations; null means none.
    /// SelectionChanged fires before the geometry and annotation events, so its handlers see the
    /// new state first. LastSelectionEvent holds the arguments of the last raised change, or null
    /// when there was none.
    /// </summary>
    public interface ISelectionState : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets something if any selection changed on last raised event.
        /// </summary>
        SelectionEventArgs? LastSelectionEvent { get; }

        /// <summary>
        /// Gets the current annotation instance as hovered.
        /// </summary>
        RendererInstanceId? HoveredInstance { get; }

        /// <summary>
        /// Gets the current annotation instance as selected.
        /// </summary>
        RendererInstanceId? SelectedInstance { get; }
        
        /// <summary>
        /// Gets the current annotation as hovered.
        /// </summary>
        int? HoveredAnnotation { get; }

        /// <summary>
        /// Gets the current annotation as selected.
        /// </summary>
        int? SelectedAnnotation { get; }

        /// <summary>
        /// Raised when any of <see cref="HoveredInstance"/> or <see cref="SelectedInstance"/> changed.
        /// </summary>
        /// <remarks>
        /// This event is triggered prior to <see cref="GeometrySelectionChanged"/> and <see cref="AnnotationSelectionChanged"/>.
        /// </remarks>
        event EventHandler<SelectionEventArgs>? SelectionChanged;

        /// <summary>
        /// Raised when any of <see cref="HoveredInstance"/> or <see cref="SelectedInstance"/> changed.
        /// </summary>
        event EventHandler<EntitySelectionEventArgs>? GeometrySelectionChanged;

        /// <summary>
        /// Raised when any of <see cref="HoveredAnnotation"/> or <see cref="SelectedAnnotation"/> changed.
        /// </summary>
        event EventHandler<AnnotationSelectionEventArgs>? AnnotationSelectionChanged;
    }
}
