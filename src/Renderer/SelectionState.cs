/*
 * Tracks the renderer's most recent selection event and its most recent hover event, and passes
 * them on to .NET listeners. When the renderer starts, it registers callbacks with the selection
 * API and the annotation API, and it disposes those registrations when the renderer stops. Each
 * callback wraps the raw data in event args, stores it by status through StoreEvent, and then
 * raises the events. SelectedInstance, HoveredInstance, SelectedAnnotation and HoveredAnnotation
 * are derived from the two stored events. Their change notifications are raised only when the
 * stored event reference actually changes.
 */
using Eltador.RendererApi;
using GlmSharp;
using System;
using System.ComponentModel;

namespace Eltador.Renderer;

public sealed class SelectionState : ObservableObject, ISelectionState, INotifyPropertyChanged
{
    private readonly ILogger _logger;

    private IDisposable _entitySubscription;
    private IDisposable _annotationSubscription;

    /// <summary>
    /// Holds Select and Deselect events of either kind, so an annotation selection replaces an
    /// entity selection and the other way round.
    /// </summary>
    private SelectionEventArgs _lastSelectionEvent;
    public SelectionEventArgs LastSelectionEvent
    {
        get => _lastSelectionEvent;
        private set
        {
            if (SetProperty(ref _lastSelectionEvent, value))
            {
                RaisePropertyChanged(nameof(SelectedInstance));
                RaisePropertyChanged(nameof(SelectedAnnotation));
            }
        }
    }

    private SelectionEventArgs _lastHoverEvent;
    public SelectionEventArgs LastHoverEvent
    {
        get => _lastHoverEvent;
        private set
        {
            if (SetProperty(ref _lastHoverEvent, value))
            {
                RaisePropertyChanged(nameof(HoveredInstance));
                RaisePropertyChanged(nameof(HoveredAnnotation));
            }
        }
    }

    public event EventHandler<SelectionEventArgs> SelectionChanged;
    public event EventHandler<AnnotationSelectionEventArgs> AnnotationSelectionChanged;
    public event EventHandler<EntitySelectionEventArgs> GeometrySelectionChanged;

    public RendererInstanceId? SelectedInstance => GetEntityInState(LastSelectionEvent, SelectionStatusChange.Select);
    public RendererInstanceId? HoveredInstance => GetEntityInState(LastHoverEvent, SelectionStatusChange.Hover);

    /// <summary>
    /// Returns an id only when the event is an entity event whose status matches. A Deselect event
    /// stored in LastSelectionEvent therefore makes SelectedInstance null.
    /// </summary>
    private static RendererInstanceId? GetEntityInState(SelectionEventArgs e, SelectionStatusChange status)
    {
        if (e is EntitySelectionEventArgs entityEvent && entityEvent.StatusChange == status)
        {
            var instanceId = entityEvent.SelectedInstance;
            if (instanceId.HasValue)
                return entityEvent.SelectedInstance;
        }

        return null;
    }

    public int? SelectedAnnotation => GetAnnotationInState(LastSelectionEvent, SelectionStatusChange.Select);
    public int? HoveredAnnotation => GetAnnotationInState(LastHoverEvent, SelectionStatusChange.Hover);

    /// <summary>
    /// Annotation id 0 counts as "no annotation", so an event carrying id 0 yields null.
    /// </summary>
    private static int? GetAnnotationInState(SelectionEventArgs e, SelectionStatusChange status)
    {
        if (e is AnnotationSelectionEventArgs annotationEvent && annotationEvent.StatusChange == status)
        {
            if (annotationEvent.AnnotationId != 0)
                return annotationEvent.AnnotationId;
        }
        return null;
    }

    public SelectionState(IEltadorInstance instance, ILogger logger)
    {
        instance.EltadorStarted += OnEltadorStarted;
        instance.EltadorStopped += OnEltadorStopped;

        _logger = logger;
        // The subscriptions are only made in OnEltadorStarted, so a renderer that is already
        // running when this is built gets no listener until its next start.
        if (instance.IsRunning)
        {
            _logger.LogDebug("We can't query for the current selection, so we need to be around at startup to register our listener.");
        }
    }

    /// <summary>
    /// Each API is optional. If one cannot be obtained, its subscription field stays null and that
    /// kind of event is never received.
    /// </summary>
    private void OnEltadorStarted(object sender, EventArgs e)
    {
        // The API scope is disposed when this handler returns, but the subscriptions it registers
        // are kept until OnEltadorStopped.
        using var api = ((IEltadorInstance)sender).BeginApiScope();

        if (api.TryGetSelectionApi(out var selectionApi))
        {
            selectionApi.RegisterEntitySelectionStatusChangeCallback(OnEntitySelectionStatusChanged, out _entitySubscription);
        }

        if (api.TryGetAnnotationApi(out var annotationApi))
        {
            annotationApi.RegisterAnnotationSelectionChangedCallback(OnAnnotationSelectionStatusChanged, out _annotationSubscription);
        }
    }

    /// <summary>
    /// Nulling the fields after disposing makes a repeated stop harmless and leaves the fields
    /// ready for the next start to assign.
    /// </summary>
    private void OnEltadorStopped(object sender, EventArgs e)
    {
        _entitySubscription?.Dispose();
        _entitySubscription = null;

        _annotationSubscription?.Dispose();
        _annotationSubscription = null;
    }

    /// <summary>
    /// The renderer calls this method. Any exception, including one thrown by a subscriber, is
    /// logged here instead of being propagated back into the renderer.
    /// </summary>
    private void OnEntitySelectionStatusChanged(int modelId, int instanceId, EntitySelectionTargetType selectionTargetType, SelectionStatusChange statusChange, ref vec3 worldspacePosition)
    {
        try
        {
            var args = new EntitySelectionEventArgs(modelId, instanceId, selectionTargetType, statusChange, worldspacePosition);
            // Storing the event before raising it means handlers already see the updated Selected
            // and Hovered properties.
            StoreEvent(args);

            SelectionChanged?.Invoke(this, args);

            if (selectionTargetType == EntitySelectionTargetType.GEOMETRY)
                GeometrySelectionChanged?.Invoke(this, args);
            else
                throw new NotImplementedException();
        }
        catch (Exception exception)
        {
            _logger.LogException(exception, "Error while handling entity selection status change");
        }
    }

    /// <summary>
    /// Follows the same order as the entity callback: store first, then raise SelectionChanged and
    /// the annotation-specific event, with exceptions logged.
    /// </summary>
    private void OnAnnotationSelectionStatusChanged(int annotationId, SelectionStatusChange statusChange)
    {
        try
        {
            var args = new AnnotationSelectionEventArgs(annotationId, statusChange);
            StoreEvent(args);

            SelectionChanged?.Invoke(this, args);
            AnnotationSelectionChanged?.Invoke(this, args);
        }
        catch (Exception exception)
        {
            _logger.LogException(exception, "Error while handling annotation selection status change");
        }
    }

    /// <summary>
    /// Hover events go to the hover slot. Select and Deselect events both go to the selection slot,
    /// so a deselect overwrites the previous selection.
    /// </summary>
    private void StoreEvent(SelectionEventArgs e)
    {
        switch (e.StatusChange)
        {
            case SelectionStatusChange.Hover:
                LastHoverEvent = e;
                break;
            case SelectionStatusChange.Select:
            case SelectionStatusChange.Deselect:
                LastSelectionEvent = e;
                break;
            default:
                throw new NotImplementedException();
        }
    }
}
