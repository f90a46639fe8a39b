namespace Eltador.Renderer
{
    /// <summary>
    /// Represents a state which can either be saved or not.
    /// </summary>
    public enum VideoPathState
    {
        /// <summary>
        /// State is configuring
        /// </summary>
        Loading,
        
        /// <summary>
        /// State is saved
        /// </summary>
        Clean,

        /// <summary>
        /// State is not saved
        /// </summary>
        Modified,

        /// <summary>
        /// The path was replaced or emptied in the video editor
        /// </summary>
        Reset
    }
}
