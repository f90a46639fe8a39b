using System;
using System.Collections.Specialized;

namespace Eltador.VideoRecording
{
    /// <summary>
    /// How the video path changed: Reset for a new or cleared path, another action for an edit,
    /// null when nothing changed.
    /// </summary>
    public class VideoPathChangedEventArgs : EventArgs
    {
        public NotifyCollectionChangedAction? Action { get; }

        public VideoPathChangedEventArgs(NotifyCollectionChangedAction? action)
        {
            Action = action;
        }
    }

    public class PreviewStoppedEventArgs : EventArgs
    {
    }
}
