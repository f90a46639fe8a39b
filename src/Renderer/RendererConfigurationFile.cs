/*
 * Identifies one of two renderer configuration files: SystemPre or UserPre.
 */
namespace Eltador.Renderer
{
    public enum RendererConfigurationFile
    {
        SystemPre,
        UserPre,
    }
}
