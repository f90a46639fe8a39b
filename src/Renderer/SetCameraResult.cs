namespace Eltador.Renderer
{
    /// <summary>
    /// Queued and Aggregated do not mean the camera has reached its target; only Complete does.
    /// </summary>
    public enum SetCameraResult
    {
        /// <summary>
        /// Renderer reported that it scheduled the camera set
        /// </summary>
        Queued,

        /// <summary>
        /// Renderer reported that it set the camera
        /// </summary>
        Complete,

        /// <summary>
        /// Eltador was interrupted before the result was reported
        /// </summary>
        Interrupted,
        
        /// <summary>
        /// The set camera attempt was aggregated with a previous attempt
        /// </summary>
        Aggregated,

        /// <summary>
        /// The set camera operation was not successful.
        /// </summary>
        Failed,
    }
}
