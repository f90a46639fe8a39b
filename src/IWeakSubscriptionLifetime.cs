namespace Eltador;

/// <summary>
/// Exposes an event that indicates the termination of this event lifetime.
/// It is safe to unsubscribe from events after the termination of this lifetime.
/// </summary>
public interface IWeakSubscriptionLifetime
{
    /// <summary>
    /// The event that is raised when this lifetime has terminated.
    /// </summary>
    event EventHandler Terminated;
}
