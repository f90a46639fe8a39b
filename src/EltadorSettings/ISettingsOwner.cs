using System;

namespace Eltador.EltadorSettings;

/// <summary>
/// An abstraction of the triggers owner designed to be used in additional settings providers.
/// </summary>
public interface ISettingsOwner
{
    /// Reference to the queue triggers method defined in RendererSettingsHandler.
    void QueueTriggers(Action action);
}
