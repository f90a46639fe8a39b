/*
 * Keeps one video path per CAD document and keeps the video editor in sync with the path of the
 * document the renderer is currently showing. Editor edits are written back into the map under the
 * active document. Loaded paths and document switches are pushed to the editor through
 * SendVideoPathState. Start, Stop and the editor's preview events occupy or release the shared
 * capture state. While a video export is running, document-closed events are queued and document
 * switches are ignored. Once the state leaves export, the queued closes are replayed and the
 * active path is resynchronised.
 */
using Eltador.Cad.Documents;
using Eltador.License;
using Eltador.RendererApi;
using Eltador.VideoRecording;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Eltador.ExtensionMethods;

namespace Eltador.Renderer;

public sealed class VideoCaptureState : ObservableObject, ICaptureState, INotifyPropertyChanged
{
    public event EventHandler<DocumentChangedEventArgs> RemovingVideoPath; // Video Path for document is removed
    public event EventHandler<ActiveDocumentChangedEventArgs> InvalidActiveVideoPath; // Active document has an invalid Video Path

    public ICadDocument SourceDocument => _rendererActiveDocumentObserver.Source;

    public bool IsAvailable => _apiCaptureState.IsAvailable;
    /// <summary>
    /// Callers going through ICaptureState get an exception here; this class exposes IsExporting
    /// and IsPreviewing instead.
    /// </summary>
    bool ICaptureState.IsRunning => throw new NotSupportedException();

    public bool IsExporting => _apiCaptureState.State == CaptureStates.CaptureVideo;
    public bool IsPreviewing => _apiCaptureState.State == CaptureStates.PreviewVideo;

    public bool HasValidPath => ActiveVideoPath?.IsValid ?? false;
    public IReadOnlyDictionary<ICadDocument, VideoPath> VideoPaths { get; }
    /// <summary>
    /// Null when no document is active or the active document has no stored path.
    /// </summary>
    public VideoPath? ActiveVideoPath
    {
        get
        {
            var document = SourceDocument;
            if (document == null)
                return null;
            VideoPaths.TryGetValue(document, out var videoPath);
            return videoPath;
        }
    }

    private readonly IEltadorInstance _instance;
    private readonly IApiCaptureState _apiCaptureState;
    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    private readonly IVideoEditor _videoEditor;
    private readonly Dictionary<ICadDocument, VideoPath> _videoPaths;
    /// <summary>
    /// Guarded by locking the list itself. It is filled only while IsExporting is true and is
    /// drained by ApplyDeferredEvents.
    /// </summary>
    private readonly List<DocumentClosedEventArgs> _deferredCloseEvents = new();

    public VideoCaptureState(IEltadorInstance instance, IApiCaptureState apiCaptureState, ICadDocuments documents, IRendererActiveDocumentObserver rendererActiveDocumentObserver, IVideoEditor videoEditor)
    {
        _instance = instance;
        _apiCaptureState = apiCaptureState;
        _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
        _videoEditor = videoEditor;

        _videoEditor.PreviewStarted += VideoEditor_OnPreviewStarted;
        _videoEditor.PreviewStopped += VideoEditor_OnPreviewStopped;
        _videoEditor.PathChanged += VideoEditor_OnPathChanged;
        _videoEditor.PathPropertiesChanged += VideoEditor_PathPropertiesChanged;

        _videoPaths = new Dictionary<ICadDocument, VideoPath>();
        VideoPaths = new ReadOnlyDictionary<ICadDocument, VideoPath>(_videoPaths);

        // Leaving the export state replays the closes that were queued during export.
        _apiCaptureState.PropertyChanged += (sender, args) =>
        {
            switch (args.PropertyName)
            {
                case nameof(_apiCaptureState.State):
                    RaisePropertyChanged(nameof(IsExporting));
                    RaisePropertyChanged(nameof(IsPreviewing));

                    if (!IsExporting)
                    {
                        ApplyDeferredEvents();
                    }
                    break;

                case nameof(_apiCaptureState.IsAvailable):
                    RaisePropertyChanged(nameof(IsAvailable));
                    break;
            }
        };

        // After each renderer start, the active document's path is pushed to the editor again.
        instance.AddStartedWeakEventHandler((_, _) => UpdateActiveVideoPath(), this);

        // Document switches during an export are skipped. ApplyDeferredEvents resynchronises once
        // the export ends.
        _rendererActiveDocumentObserver.PropertyChanged += (_, _) =>
        {
            if (!IsExporting)
                UpdateActiveVideoPath();
        };

        documents.DocumentClosed += DocumentsProviderOnDocumentClosed;
    }

    /// <summary>
    /// The list is copied and cleared under the lock and replayed outside it. A close that arrives
    /// during the replay, while still exporting, is therefore queued again rather than lost.
    /// </summary>
    private void ApplyDeferredEvents()
    {
        DocumentClosedEventArgs[] deferredEvents;
        lock (_deferredCloseEvents)
        {
            deferredEvents = _deferredCloseEvents.ToArray();
            _deferredCloseEvents.Clear();
        }

        foreach (var deferredEvent in deferredEvents)
        {
            DocumentsProviderOnDocumentClosed(null, deferredEvent);
        }

        UpdateActiveVideoPath();
    }

    public void Start() => _apiCaptureState.Occupy(CaptureStates.CaptureVideo);

    public void Stop() => _apiCaptureState.Release(CaptureStates.CaptureVideo);

    /// <summary>
    /// Null data removes the document's path. A new entry starts with keyframe count -1 and state
    /// Loading, so it is invalid until the editor reports keyframes. An existing entry only has its
    /// Data replaced. If sending to the editor throws, the entry is removed and the exception is
    /// rethrown.
    /// </summary>
    public void LoadVideoPath(ICadDocument document, byte[] data)
    {
        if (data == null)
            _videoPaths.Remove(document, out _);
        else
        {
            _videoPaths.AddOrUpdate(document, k => new VideoPath(document, data, -1, VideoPathState.Loading),
                (k, v) =>
                {
                    v.Data = data;
                    return v;
                });
        }

        try
        {
            SendVideoPathState(document, isDocumentSwitch: false);
        }
        catch
        {
            _videoPaths.Remove(document);
            throw;
        }

        OnDocumentPathChanged(document);
    }

    /// <summary>
    /// A Reset action records state Reset, and every other action records Modified. A null action
    /// means nothing changed.
    /// </summary>
    private void VideoEditor_OnPathChanged(object _, VideoPathChangedEventArgs args)
    {
        VideoPathState state;
        if (args.Action == null)
            return; // no actual change
        if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            state = VideoPathState.Reset;
        else
            state = VideoPathState.Modified;

        UpdateActiveVideoPath(state);
    }

    private void VideoEditor_PathPropertiesChanged(object _, EventArgs args)
        => UpdateActiveVideoPath(VideoPathState.Modified);

    /// <summary>
    /// Reads the keyframe count and path data back from the editor and stores them under the active
    /// document, creating the entry if it is missing. Without an active document, the editor change
    /// is dropped.
    /// </summary>
    private void UpdateActiveVideoPath(VideoPathState state)
    {
        var document = SourceDocument;
        if (document == null)
            return;
        var keyframeCount = _videoEditor.GetVideoPathkeyframeCount();
        var pathData = _videoEditor.GetVideoPath();
        _videoPaths.AddOrUpdate(document, d => new VideoPath(d, pathData, keyframeCount, state), (d, p) =>
        {
            p.KeyframeCount = keyframeCount;
            p.Data = pathData;
            p.State = state;
            return p;
        });
        OnDocumentPathChanged(document);
    }

    /// <summary>
    /// Preview only occupies the capture state when it is available. Stopping always releases
    /// PreviewVideo.
    /// </summary>
    private void VideoEditor_OnPreviewStarted(object _, EventArgs args)
    {
        if (IsAvailable)
            _apiCaptureState.Occupy(CaptureStates.PreviewVideo);
    }

    private void VideoEditor_OnPreviewStopped(object _, EventArgs args)
    {
        _apiCaptureState.Release(CaptureStates.PreviewVideo);
    }

    /// <summary>
    /// Pushes the active document's stored path to the editor as a document switch. A failure
    /// raises InvalidActiveVideoPath instead of propagating.
    /// </summary>
    private void UpdateActiveVideoPath()
    {
        var document = SourceDocument;
        try
        {
            // Initial sync
            SendVideoPathState(document, isDocumentSwitch: true);
        }
        catch
        {
            InvalidActiveVideoPath?.Invoke(this, new ActiveDocumentChangedEventArgs { ActiveDocument = document });
        }

        RaisePropertyChanged(nameof(ActiveVideoPath));
    }

    /// <summary>
    /// RemovingVideoPath is raised before the entry is removed, so handlers can still read it. If
    /// the closed document is the active one, the resend finds no entry and passes null data to the
    /// editor.
    /// </summary>
    private void DocumentsProviderOnDocumentClosed(object _, DocumentClosedEventArgs closedEvent)
    {
        if (IsExporting)
        {
            lock (_deferredCloseEvents)
            {
                _deferredCloseEvents.Add(closedEvent);
            }

            return;
        }

        var document = closedEvent.Document;

        RemovingVideoPath?.Invoke(this, new DocumentChangedEventArgs(document));
        _videoPaths.Remove(document);

        OnDocumentPathChanged(document);

        if (document == SourceDocument)
            SendVideoPathState(document);
    }

    private void OnDocumentPathChanged(ICadDocument document)
    {
        if (document == SourceDocument)
            RaisePropertyChanged(nameof(ActiveVideoPath));
    }

    /// <summary>
    /// Does nothing while the renderer is not running. A null document or a missing entry sends
    /// null data.
    /// </summary>
    private void SendVideoPathState(ICadDocument document, bool isDocumentSwitch = true)
    {
        if (!_instance.IsRunning)
            return;

        VideoPath videoPath = null;
        if (document != null)
            VideoPaths.TryGetValue(document, out videoPath);

        _videoEditor.SetVideoPath(videoPath?.Data, isDocumentSwitch);
    }
}
