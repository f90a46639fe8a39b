namespace Eltador.VideoRecording;

/// <summary>
/// Raised when the preview of the video path stops.
/// </summary>
public class PreviewStoppedEventArgs : EventArgs
{
}
