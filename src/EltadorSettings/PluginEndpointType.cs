namespace Eltador.EltadorSettings
{
    /// <summary>
    /// The endpoint the plug-in communicates with.
    /// </summary>
    public enum PluginEndpointType
    {
        /// <summary>
        /// Values are explicit so a stored endpoint keeps its meaning if members are reordered.
        /// </summary>
        Production = 0,
        Sandbox = 1,
        Local = 2,
    }
}
