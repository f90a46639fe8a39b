namespace Eltador.Screenshot
{
    /// <summary>
    /// The batch rendering types to which the creation of the batch rendering files has a bit different conditions to fulfill.
    /// </summary>
    public enum BatchRenderingType
    {
        /// <summary>
        /// The creation of screenshots of the same size from an Eltador camera path.
        /// </summary>
        Images,

        /// <summary>
        /// The creation of monoscopic panorama images of the same size from an Eltador camera path.
        /// </summary>
        MonoPanoramas,

        /// <summary>
        /// The creation of stereoscopic panorama images of the same size from an Eltador camera path.
        /// </summary>
        StereoPanoramas,
    }
}
