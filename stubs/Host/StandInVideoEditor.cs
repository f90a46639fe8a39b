// Stand-in for the renderer's video editor (IVideoEditor), over the stand-in renderer's video path.
using System.Collections.Specialized;
using Eltador.RendererApi;
using Eltador.VideoRecording;

namespace Eltador.Stubs.Host;

/// <summary>
/// Edits the keyframes and properties the stand-in renderer keeps. Edits and SetVideoPath with a path from a file or
/// storage raise PathChanged (so the module reads the new keyframe count); SetVideoPath on a document switch (the
/// module loading a document's own path) does not. Path bytes: the properties, the keyframe count, then 14 floats per
/// keyframe.
/// </summary>
public sealed class StandInVideoEditor(StandInRenderer renderer) : IVideoEditor
{
    private int _entered = -1;
    private bool _visible = true;

    public event EventHandler<VideoPathChangedEventArgs>? PathChanged;
    public event EventHandler<EventArgs>? PathPropertiesChanged;
    public event EventHandler<VideoPathKeyframeEnteredEventArgs>? KeyframeEntered;
    public event EventHandler<EventArgs>? PreviewStarted;
    public event EventHandler<PreviewStoppedEventArgs>? PreviewStopped;

    public bool IsPreviewing { get; private set; }
    public bool GridlinesVisible { get; private set; }
    private List<Keyframe> Keyframes => renderer.VideoPathKeyframes;

    /// <summary>Empties the path and keeps its properties.</summary>
    public void CreateNewVideoPath() => Edit(NotifyCollectionChangedAction.Reset, () => Keyframes.Clear());

    public void ClearVideoPath()
    {
        Edit(NotifyCollectionChangedAction.Reset, () => Keyframes.Clear());
        SetVideoPathProperties(new VideoPathProperties(default));
    }

    public void DeleteKeyframe(VideoPathKeyframe? keyframe) => DeleteKeyframeAt(keyframe?.Index ?? _entered);

    public void DeleteKeyframeAt(int index) => Edit(NotifyCollectionChangedAction.Remove, () => Keyframes.RemoveAt(index));

    public bool CheckHasEntereKeyframe() => _entered >= 0;

    public void EnterKeyframe(VideoPathKeyframe keyframe) => EnterKeyframeAt(keyframe.Index);

    public void EnterKeyframeAt(int index)
    {
        _entered = index < Keyframes.Count ? index : throw new ArgumentOutOfRangeException(nameof(index));
        KeyframeEntered?.Invoke(this, new VideoPathKeyframeEnteredEventArgs(index));
    }

    public bool GetVideoPathVisibility() => _visible;

    public byte[] GetVideoPath()
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        var p = renderer.VideoPathParams;
        writer.Write(p.TotalDuration);
        writer.Write(p.ShakyCam);
        writer.Write(p.EasingInOut);
        writer.Write(Keyframes.Count);
        foreach (var value in Keyframes.SelectMany(ToFloats)) writer.Write(value);
        return stream.ToArray();
    }

    public VideoPathKeyframe GetVideoPathkeyframeAt(int index) => new(Keyframes[index], index);

    public int GetVideoPathkeyframeCount() => Keyframes.Count;

    public List<VideoPathKeyframe> GetVideoPathKeyframes() => Keyframes.Select((k, i) => new VideoPathKeyframe(k, i)).ToList();

    public VideoPathProperties GetVideoPathProperties() => new(renderer.VideoPathParams);

    public void InsertNewKeyframeAt(VideoPathKeyframe keyframe, int index)
        => Edit(NotifyCollectionChangedAction.Add, () => Keyframes.Insert(index, keyframe.GetRenderingApiKeyFrame()));

    public void LeaveEnteredKeyframe() => _entered = -1;

    public void SetGridlineVisiblity(bool visible) => GridlinesVisible = visible;

    public void SetVideoPathVisibility(bool visible) => _visible = visible;

    /// <summary>Null bytes empty the path; bytes not in the form GetVideoPath writes throw and change nothing.</summary>
    public void SetVideoPath(byte[]? pathBytes, bool isDocumentSwitch)
    {
        var (properties, keyframes) = (default(VideoPathParams), new List<Keyframe>());
        if (pathBytes != null)
        {
            using var reader = new BinaryReader(new MemoryStream(pathBytes));
            properties = new VideoPathParams { TotalDuration = reader.ReadSingle(), ShakyCam = reader.ReadBoolean(), EasingInOut = reader.ReadBoolean() };
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
                keyframes.Add(FromFloats(Enumerable.Range(0, 14).Select(_ => reader.ReadSingle()).ToArray()));
            if (reader.BaseStream.Position != pathBytes.Length) throw new InvalidDataException("Trailing bytes after the video path.");
        }
        renderer.VideoPathParams = properties;
        Keyframes.Clear();
        Keyframes.AddRange(keyframes);
        _entered = -1;
        if (!isDocumentSwitch) PathChanged?.Invoke(this, new VideoPathChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public void SetVideoPathProperties(VideoPathProperties videoPathProperties)
    {
        renderer.VideoPathParams = videoPathProperties.GetRenderingApiVidepPathParams();
        PathPropertiesChanged?.Invoke(this, EventArgs.Empty);
    }

    public void StartPreviewAt(int index = 0)
    {
        if (index >= Keyframes.Count) throw new ArgumentOutOfRangeException(nameof(index));
        IsPreviewing = true;
        PreviewStarted?.Invoke(this, EventArgs.Empty);
    }

    public void StartPreviewAt(VideoPathKeyframe keyframe) => StartPreviewAt(keyframe.Index);

    public void StopPreview()
    {
        if (!IsPreviewing) return;
        IsPreviewing = false;
        PreviewStopped?.Invoke(this, new PreviewStoppedEventArgs());
    }

    public bool TryGetEnteredKeyframe(out VideoPathKeyframe? enteredKeyframe)
    {
        enteredKeyframe = _entered >= 0 ? GetVideoPathkeyframeAt(_entered) : null;
        return enteredKeyframe != null;
    }

    public bool TryGetEnteredKeyframeIndex(out int index)
    {
        index = _entered;
        return index >= 0;
    }

    public void UpdateKeyframe(VideoPathKeyframe keyframe)
        => Edit(NotifyCollectionChangedAction.Replace, () => Keyframes[keyframe.Index] = keyframe.GetRenderingApiKeyFrame());

    private void Edit(NotifyCollectionChangedAction action, Action edit)
    {
        edit();
        if (action != NotifyCollectionChangedAction.Replace) _entered = -1;
        PathChanged?.Invoke(this, new VideoPathChangedEventArgs(action));
    }

    private static float[] ToFloats(Keyframe k) =>
    [
        k.Position.x, k.Position.y, k.Position.z, k.LookAt.x, k.LookAt.y, k.LookAt.z, k.Timestamp, k.EffectiveTimestamp,
        k.TimeOfDay, k.EffectiveTimeOfDay, k.FieldOfView, k.EffectiveFieldOfView, k.FocalDistance, k.EffectiveFocalDistance
    ];

    private static Keyframe FromFloats(float[] f) => new()
    {
        Position = new(f[0], f[1], f[2]), LookAt = new(f[3], f[4], f[5]), Timestamp = f[6], EffectiveTimestamp = f[7],
        TimeOfDay = f[8], EffectiveTimeOfDay = f[9], FieldOfView = f[10], EffectiveFieldOfView = f[11],
        FocalDistance = f[12], EffectiveFocalDistance = f[13]
    };
}
