using GlmSharp;

namespace Eltador.ViewManagement.Calculations;

/// <summary>
/// Orientations of the renderer camera. The world has z up; the camera looks along its local +y with its local +z up,
/// so the identity orientation looks level along +y.
/// </summary>
public static class CameraOrientation
{
    public static readonly dvec3 Forward = new(0, 1, 0);
    public static readonly dvec3 Up = new(0, 0, 1);

    /// <summary>The orientation without roll that looks along direction: a turn about z, then a tilt about the local x.</summary>
    public static dquat FromDirection(dvec3 direction)
    {
        var f = direction.Normalized;
        return dquat.FromAxisAngle(Math.Atan2(-f.x, f.y), Up) * dquat.FromAxisAngle(Math.Asin(Math.Clamp(f.z, -1, 1)), new dvec3(1, 0, 0));
    }

    /// <summary>The orientation that looks along direction, rolled about it so that the camera's up leans towards up.</summary>
    public static dquat FromDirection(dvec3 direction, dvec3 up)
    {
        var level = FromDirection(direction);
        var levelUp = level * Up;
        var roll = Math.Atan2(dvec3.Dot(dvec3.Cross(levelUp, up), direction.Normalized), dvec3.Dot(levelUp, up));
        return level * dquat.FromAxisAngle(roll, Forward);
    }
}
