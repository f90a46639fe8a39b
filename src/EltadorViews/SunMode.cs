using System;

namespace Eltador.EltadorViews
{
    /// <summary>
    /// Member names are stored through serialization, so renaming them breaks stored data.
    /// </summary>
    [Serializable]
    public enum SunMode
    {
        /// <summary>
        /// In this mode the sun follows the configured date.
        /// </summary>
        DATE,   // date determines the sun position

        /// <summary>
        /// The sun direction is set by itself, so changing the date does not move it.
        /// </summary>
        VECTOR  // there is no link between date and sun position
    }
}
