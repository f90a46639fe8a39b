namespace Eltador.ComputerStats
{
    /// <summary>
    /// The vendor of a graphics adapter.
    /// </summary>
    public enum AdapterType
    {
        /// <summary>
        /// Zero is the fallback when the adapter vendor cannot be identified, so new values must
        /// not reuse it.
        /// </summary>
        Unknown = 0,
        Nvidia = 1,
        Amd = 2,
        Apple = 3,
    }
}
