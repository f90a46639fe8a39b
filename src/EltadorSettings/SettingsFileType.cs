namespace Eltador.EltadorSettings
{
    /// <summary>
    /// The kind of file referenced by a setting.
    /// </summary>
    public enum SettingsFileType
    {
        /// <summary>
        /// Tells the file system provider which kind of file it is copying into the renderer.
        /// </summary>
        Skybox = 0,
        LoadingScreenBackground = 1,
        UiOverlay = 2,
        CustomIcon = 3,
    }
}
