using System.Collections.Specialized;

namespace Eltador.VideoRecording;

/// <summary>
/// Tells how the video path changed: Reset when it was replaced or cleared, null when nothing changed.
/// </summary>
public class VideoPathChangedEventArgs : EventArgs
{
    public NotifyCollectionChangedAction? Action { get; }

    public VideoPathChangedEventArgs(NotifyCollectionChangedAction? action)
    {
        Action = action;
    }
}
