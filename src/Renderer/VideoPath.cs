/*
 * An observable video path for one document, holding raw path data, a keyframe count and a load or
 * edit state. Its setters are internal, so the owner updates it in place.
 */
using Eltador.Cad.Documents;

namespace Eltador.Renderer;

public class VideoPath : ObservableObject
{
    public ICadDocument Document { get; }

    private byte[] _data;
    public byte[] Data
    {
        get => _data;
        internal set => SetProperty(ref _data, value);
    }

    private int _keyframeCount;
    public int KeyframeCount
    {
        get => _keyframeCount;
        // A change of count also raises IsValid, because IsValid is derived from it.
        internal set
        {
            if (SetProperty(ref _keyframeCount, value))
                RaisePropertyChanged(nameof(IsValid));
        }
    }

    /// <summary>
    /// A path needs at least two keyframes. The -1 count used while loading therefore counts as
    /// invalid.
    /// </summary>
    public bool IsValid => KeyframeCount >= 2;

    private VideoPathState _state;
    public VideoPathState State
    {
        get => _state;
        internal set => SetProperty(ref _state, value);
    }

    public VideoPath(ICadDocument document, byte[] data, int keyframeCount, VideoPathState state)
    {
        Document = document;
        Data = data;
        KeyframeCount = keyframeCount;
        State = state;
    }
}
