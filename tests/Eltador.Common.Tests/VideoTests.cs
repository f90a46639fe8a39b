using Eltador.RendererApi;
using Eltador.VideoRecording;
using GlmSharp;
using Xunit;

namespace Eltador.Common.Tests;

public class VideoTests
{
    [Fact]
    public void KeyframeWrapper_MapsUnsetToNullAndWritesThroughToRendererKeyframe()
    {
        var keyframe = new VideoPathKeyframe();
        Assert.Equal((null, null, null, null), (keyframe.Timestamp, keyframe.TimeOfDay, keyframe.FieldOfView, keyframe.FocalDistance));
        keyframe.Timestamp = TimeSpan.FromSeconds(2.5);
        keyframe.TimeOfDay = TimeSpan.FromHours(25.5);
        keyframe.FieldOfView = 0.7f;
        keyframe.CameraConfiguration = new KeyframeCamera(new vec3(1, 2, 3), new vec3(4, 5, 6));
        var api = keyframe.GetRenderingApiKeyFrame();
        Assert.Equal((2.5f, 25.5f, 0.7f, -1f, 3f, 6f), (api.Timestamp, api.TimeOfDay, api.FieldOfView, api.FocalDistance, api.Position.z, api.LookAt.z));
        Assert.Equal(TimeSpan.FromHours(1.5), keyframe.TimeOfDay);
        keyframe.Timestamp = null;
        Assert.Equal(-1f, keyframe.GetRenderingApiKeyFrame().Timestamp);
    }

    [Fact]
    public void PathPropertiesWrapper_WritesSecondsAndSwitchesThrough()
    {
        var properties = new VideoPathProperties(new VideoPathParams { TotalDuration = 10 });
        Assert.Equal(TimeSpan.FromSeconds(10), properties.TotalDuration);
        properties.TotalDuration = TimeSpan.FromMinutes(1);
        properties.ShakyCam = true;
        var api = properties.GetRenderingApiVidepPathParams();
        Assert.Equal((60f, true, false), (api.TotalDuration, api.ShakyCam, api.EasingInOut));
    }
}
