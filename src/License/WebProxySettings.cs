namespace Eltador.License;

/// <summary>
/// The proxy the module's web requests go through.
/// </summary>
public class WebProxySettings
{
    public bool UseSystemProxy { get; set; } = true;
    public string? Url { get; set; }
    public short Port { get; set; }
    public string? Username { get; set; }
    public string? Password { get; set; }
}
