namespace Eltador.Renderer
{
    /// <summary>
    /// The capture states of Eltador, which are used to determine which capture modes are currently available/active.
    /// </summary>
    public enum CaptureStates
    {
        /// <summary>
        /// This mode is active when the capture is currently not running (<c>IArCaptureModeState.IsRunning == false</c>).
        /// </summary>
        NotCapturing = 0,

        /// <summary>
        /// The screenshot capturing first takes a few test screenshot in order to calculate the total number of screenshots to be taken.
        /// This test call is interrupted on the first call to GetCaptureBuffer.
        /// Afterwards the screenshot capturing will be progressed by the viewport drawing.
        /// </summary>
        CaptureScreenshot,

        /// <summary>
        /// Currently the renderer is running in batch rendering mode.
        /// In this mode the renderer doesn't wait for user input until all frames are rendered.
        /// </summary>
        BatchRendering,

        /// <summary>
        /// A video is currently being captured.
        /// </summary>
        CaptureVideo,

        /// <summary>
        /// A video preview is currently being played.
        /// </summary>
        PreviewVideo,

        /// <summary>
        /// When capturing a panorama screenshot, the renderer renders a monoscopic or stereoscopic panorama image with a 360° horizontal and 180° vertical field of view.
        /// </summary>
        CapturePanorama,

        /// <summary>
        /// A standalone HTML-file of the current scene captured in the ArchViz-mode by the user.
        /// </summary>
        ExportStandalone,

        /// <summary>
        /// A Vray scene file of the current scene.
        /// </summary>
        ExportVrayScene,
    }
}
