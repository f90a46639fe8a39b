using System;
using Avalonia.Input;

namespace Eltador.Hotkeys
{
    /// <summary>
    /// A helper class that collects key presses and identifies a complete hotkey combination
    /// to determine if already assigned or get usable for assignment.
    /// </summary>
    public interface IHotKeySelectHelper
    {
        /// <summary>
        /// An event that is triggered upon key and modifiers changed and loses focus. This event is not triggered on direct set.
        /// </summary>
        event EventHandler StateChanged;

        /// <summary>
        /// Gets a flag indicating whether a complete hotkey combination is set where no modifier is used or a letter key is missing.
        /// </summary>
        bool IsDangerousHotKey { get; }

        /// <summary>
        /// Gets a flag indicating whether a complete hotkey combination is set with a letter key.
        /// </summary>
        /// <remarks>The hotkey will not be dangerous if a modifier is set but is not a must at this setting.</remarks>
        bool HasFullHotKey { get; }

        /// <summary>
        /// Gets the current hotkey combination as <see cref="KeyStroke"/> element.
        /// </summary>
        /// <returns>The <see cref="KeyStroke"/> element of the current key combination.</returns>
        KeyStroke GetActiveHotKey();

        /// <summary>
        /// Handles a given <see cref="KeyEventArgs"/> to detect a new hotkey combination.
        /// </summary>
        /// <param name="e">The <see cref="KeyEventArgs"/> of an Avalonia key event that is fired by the <see cref="InputElement"/> this class is attached to.</param>
        void UpdateHotKey(KeyEventArgs e);

        /// <summary>
        /// Resets a hotkey combination to have no key and modifier set.
        /// </summary>
        void Reset();
    }
}
