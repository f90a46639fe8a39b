/*
 * Pairs modifier flags (Item1) with a physical key (Item2) as a tuple, so two strokes with equal
 * items compare equal.
 */
using System;
using Avalonia.Input;

namespace Eltador.Hotkeys;

public class KeyStroke : Tuple<KeyModifiers, PhysicalKey>
{
    public KeyStroke(KeyModifiers modifier, PhysicalKey key) : base(modifier, key)
    {

    }
}
