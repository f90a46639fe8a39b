using GlmSharp;

namespace Eltador.VideoRecording;

/// <summary>
/// Where a keyframe's camera stands and the point it looks at.
/// </summary>
public readonly record struct KeyframeCamera(vec3 Position, vec3 LookAt);
