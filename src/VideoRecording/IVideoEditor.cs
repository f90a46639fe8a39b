using System.Collections.Generic;
using System;

namespace Eltador.VideoRecording;

/// <summary>
/// Provides modifiable access to a video path independent of the rendering system.
/// </summary>
/// <remarks>
/// <para>
/// Lifecycle:
/// This interface has a session-like lifecycle: After creation by the user, the instance
/// will observe the currently active document over its entire lifetime. If the active document
/// changes, any write operations to this interface will be directed at the new one.
/// </para>
/// <para>
/// Session Data:
/// <see cref="IVideoEditor"/> - unlike several other app features - does not provides direct read/write access
/// to the associated documents video path data. This is because a video path is considered
/// active session state. Additional data - such as which keyframe is currently entered/selected -
/// is also considered session state, but unlike the video path itself is not stored within
/// a document.
/// </para>
/// </remarks>
public interface IVideoEditor
{
    /// <summary>
    /// This event fires when the video path changes through external influence while it is active.
    /// </summary>
    event EventHandler<VideoPathChangedEventArgs> PathChanged;

    /// <summary>
    /// This event fires when the video path properties change or are requested. 
    /// </summary>
    event EventHandler<EventArgs> PathPropertiesChanged;

    /// <summary>
    /// This event fires when the renderer enters the surrounding keyframe during video preview. 
    /// </summary>
    event EventHandler<VideoPathKeyframeEnteredEventArgs> KeyframeEntered;

    /// <summary>
    /// Occurs when preview of the current video path starts.
    /// </summary>
    event EventHandler<EventArgs> PreviewStarted;

    /// <summary>
    /// Occurs when preview of the current video path stops.
    /// </summary>
    event EventHandler<PreviewStoppedEventArgs> PreviewStopped;

    /// <summary>
    /// Creates new, empty videopath based on properties of last one.
    /// </summary>
    void CreateNewVideoPath();

    /// <summary>
    /// Sets the current video path data to default values.
    /// </summary>
    void ClearVideoPath();

    /// <summary>
    /// Deletes a keyframe.
    /// If the keyframe is not specified, the currently entered one will be deleted.
    /// </summary>
    void DeleteKeyframe(VideoPathKeyframe keyframe);

    /// <summary>
    /// Index-based calls address keyframes in path order, from 0 to GetVideoPathkeyframeCount()
    /// minus 1.
    /// </summary>
    void DeleteKeyframeAt(int index);

    bool CheckHasEntereKeyframe();

    void EnterKeyframe(VideoPathKeyframe keyframe);

    void EnterKeyframeAt(int index);

    bool GetVideoPathVisibility();

    /// <summary>
    /// Serialized path data; the same form is accepted by SetVideoPath.
    /// </summary>
    byte[] GetVideoPath();

    VideoPathKeyframe GetVideoPathkeyframeAt(int index);

    int GetVideoPathkeyframeCount();

    List<VideoPathKeyframe> GetVideoPathKeyframes();

    VideoPathProperties GetVideoPathProperties();

    void InsertNewKeyframeAt(VideoPathKeyframe keyframe, int index);

    /// <summary>
    /// Moves the view to the Perspective camera if the video path camera is active.
    /// </summary>
    void LeaveEnteredKeyframe();

    /// <summary>
    /// Both setters take effect on the document that is active when they are called.
    /// </summary>
    void SetGridlineVisiblity(bool visible);

    void SetVideoPathVisibility(bool visible);

    /// <summary>
    /// Sets the current video path to an imported one from a file or storage.
    /// </summary>
    void SetVideoPath(byte[] pathBytes, bool isDocumentSwitch);

    /// <summary>
    /// Applying properties is expected to raise PathPropertiesChanged for listeners.
    /// </summary>
    void SetVideoPathProperties(VideoPathProperties videoPathProperties);

    /// <summary>
    /// Starts preview of the current video path.
    /// </summary>
    void StartPreviewAt(int index = 0);

    /// <summary>
    /// Starts preview of the current video path.
    /// </summary>
    void StartPreviewAt(VideoPathKeyframe keyframe);

    /// <summary>
    /// Stops the running preview.
    /// </summary>
    void StopPreview();

    /// <summary>
    /// Returns false, with a null keyframe or an unusable index, when no keyframe is entered.
    /// </summary>
    bool TryGetEnteredKeyframe(out VideoPathKeyframe? enteredKeyframe);

    bool TryGetEnteredKeyframeIndex(out int index);

    /// <summary>
    /// Writes the keyframe back into the path of the document that is active now, which is the
    /// target of all write operations.
    /// </summary>
    void UpdateKeyframe(VideoPathKeyframe keyframe);
}
