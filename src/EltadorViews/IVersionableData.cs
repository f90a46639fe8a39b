namespace Eltador.EltadorViews
{
    /// <summary>
    /// Implemented by data that can be persisted as host application data.
    /// </summary>
    public interface IVersionableData
    {
        /// <summary>
        /// The version of this instance, as seen at the time it was last serialized.
        /// </summary>
        int Version { get; }

        /// <summary>
        /// A unique term that distinguishes this implementation.
        /// </summary>
        /// <remarks>
        /// This string may not be empty, contain only whitespace or contain any of the following characters.
        /// <list type="bullet">
        ///   <item>Slash (/)</item>
        ///   <item>Semicolon (;)</item>
        ///   <item>Colon (:)</item>
        ///   <item>Comma (,)</item>
        /// </list>
        /// </remarks>
        string TypeName { get; }
    }
}
