namespace Eltador.Renderer
{
    /// <summary>
    /// Possible values for <see cref="IRenderer.NavigationMethod"/>.
    /// </summary>
    public enum RendererNavigationMethod
    {
        /// <summary>
        /// Navigate through the scene (like Lookaround), but with fixed camera height (first-person view).
        /// </summary>
        Teleport,

        /// <summary>
        /// Default Eltador navigation method.
        /// </summary>
        Lookaround,
    }
}
