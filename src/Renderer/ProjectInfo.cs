/*
 * Holds a project location, a date and time and the scene time information, all set once in the
 * constructor and read-only afterwards.
 */
using Eltador.RendererApi;
using System;

namespace Eltador.Renderer;

public class ProjectInfo
{
    public ProjectInfo(ProjectLocation location, DateTime dateTime, SceneTimeInformation timeInformation)
    {
        Location = location;
        DateTime = dateTime;
        TimeInformation = timeInformation;
    }

    public ProjectLocation Location { get; }
    public DateTime DateTime { get; }
    public SceneTimeInformation TimeInformation { get; }
}
