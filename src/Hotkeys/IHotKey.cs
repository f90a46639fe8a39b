using System;

namespace Eltador.Hotkeys
{
    /// <summary>
    /// Represents a hotkey which may be registered to an <see cref="IHotkeyRegistration" />.
    /// </summary>
    public interface IHotKey
    {
        /// <summary>
        /// Gets a flag indicating whether the hotkey is active, meaning it is assigned and the key combo is not null.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Gets or sets the key combo.
        /// </summary>
        KeyStroke? KeyStroke { get; set; }

        /// <summary>
        /// An event that is triggered if the registration changes, so when the hotkey is registered or unregistered.
        /// </summary>
        /// <remarks>This is for internal use only and typically is only triggered by <see cref="IHotkeyRegistration" />.</remarks>
        event EventHandler RegistrationChanged;
    }
}
