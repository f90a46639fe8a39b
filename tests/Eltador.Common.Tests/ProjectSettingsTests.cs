/*
 * Tests for XmlProjectSettings, stored as local/Eltador.config under a temporary directory, and
 * for the proxy and HTTP providers built on it. Each call to Settings() makes a new instance that
 * reads the file again, so a second instance shows what was persisted. The proxy password is saved
 * encrypted under LicProxyPasswordV2, while a legacy plain LicProxyPassword value is kept as it is
 * until the password changes. The provider tests check that saved proxy settings reach
 * WebProxyProvider and an HttpProvider created earlier.
 */
using System.Net;
using System.Net.Sockets;
using Eltador.EltadorSettings;
using Eltador.Network;
using Xunit;

namespace Eltador.Common.Tests;

public sealed class ProjectSettingsTests : TempDirTest
{
    /// <summary>
    /// Collects logged messages; the tests expect no messages, except for the single decryption
    /// failure.
    /// </summary>
    private readonly RecordingLogger _log = new();

    private XmlProjectSettings Settings() => new(Fs, new TestDirectories(Dir), _log);

    private string Text() => Fs.ReadAllText(P("local", "Eltador.config"));

    /// <summary>
    /// Writes a config by hand, for the legacy and broken password cases that the settings class
    /// itself would not produce.
    /// </summary>
    private void WriteFile(string elements)
    {
        Directory.CreateDirectory(P("local"));
        Fs.WriteAllText(P("local", "Eltador.config"), $"<ProjectSettings>{elements}</ProjectSettings>");
    }

    /// <summary>
    /// The proxy values are set but not saved; callers decide when Save runs.
    /// </summary>
    private XmlProjectSettings ProxySettings(short port)
    {
        var s = Settings();
        var p = s.WebProxySettings;
        (p.UseSystemProxy, p.Url, p.Port, p.Username, p.Password) = (false, "127.0.0.1", port, "bob", "s3cret");
        return s;
    }

    [Fact]
    public void SavedSettingsLoadBackWithPasswordEncrypted()
    {
        var s = ProxySettings(3128);
        s.LogLevel = LogLevel.Debug;
        s.WebservicesEndpoint = PluginEndpointType.Sandbox;
        s.ShowFirstStepsWindow = false;
        s.SurveySuppressDate = new DateTime(2024, 5, 6, 7, 8, 9);
        s.Save();

        var text = Text();
        Assert.Contains("<LicProxyPasswordV2>", text);
        // The password appears neither in clear text nor under the old element name, yet a fresh
        // instance reads it back as "s3cret".
        Assert.DoesNotContain("s3cret", text);
        var r = Settings();
        var p = r.WebProxySettings;
        Assert.Equal((false, "127.0.0.1", (short)3128, "bob", "s3cret"), (p.UseSystemProxy, p.Url, p.Port, p.Username, p.Password));
        Assert.Equal((LogLevel.Debug, PluginEndpointType.Sandbox, false, new DateTime(2024, 5, 6, 7, 8, 9)),
            (r.LogLevel, r.WebservicesEndpoint, r.ShowFirstStepsWindow, r.SurveySuppressDate));
        Assert.Empty(_log.Messages);
    }

    [Fact]
    public void LastUsedPathsAndSkippedVersionsSaveThemselves()
    {
        var s = Settings();
        // There is no Save in this test, so these calls persist on their own; the fresh instance
        // below reads them from the file.
        s.SetLastUsedPath("export", Dir);
        s.SetLastUsedPath("gone", P("missing"));
        s.AddSkippedVersion("3.1");
        var r = Settings();
        Assert.Equal(Dir, r.GetLastUsedPath("export"));
        // A remembered path to a directory that does not exist reads back as null.
        Assert.Null(r.GetLastUsedPath("gone"));
        Assert.Equal(["3.1"], r.SkippedVersions);

        // Setting a whitespace path clears the entry for the next instance.
        r.SetLastUsedPath("export", " ");
        Assert.Null(Settings().GetLastUsedPath("export"));
    }

    [Fact]
    public void LegacyPlainPasswordIsKeptPlainUntilChanged()
    {
        WriteFile("<LicProxyPassword>old</LicProxyPassword>");
        var s = Settings();
        Assert.Equal("old", s.WebProxySettings.Password);

        // Saving without changing the password keeps the legacy plain element and writes no V2
        // element.
        s.Save();
        Assert.Contains("<LicProxyPassword>old</LicProxyPassword>", Text());
        Assert.DoesNotContain("LicProxyPasswordV2", Text());

        // Once the password changes, the plain element is dropped and only the encrypted V2
        // element is written.
        s.WebProxySettings.Password = "n3wPass";
        s.Save();
        var text = Text();
        Assert.Contains("<LicProxyPasswordV2>", text);
        Assert.DoesNotContain("<LicProxyPassword>", text);
        Assert.DoesNotContain("n3wPass", text);
        Assert.Equal("n3wPass", Settings().WebProxySettings.Password);
    }

    [Fact]
    public void UndecryptablePasswordIsLoggedAndLegacyValueKept()
    {
        // The V2 value is not valid base64, so decryption fails; that failure is logged once and
        // the legacy value is used instead.
        WriteFile("<LicProxyPassword>old</LicProxyPassword><LicProxyPasswordV2>not base64!</LicProxyPasswordV2>");
        var s = Settings();
        Assert.Equal("old", s.WebProxySettings.Password);
        Assert.Equal(["Failed to decrypt proxy password"], _log.Messages);

        // The save writes the kept value as V2 and removes the legacy element; the checked text
        // "<LicProxyPassword>" ends in ">", so it does not match "<LicProxyPasswordV2>".
        s.Save();
        Assert.DoesNotContain("<LicProxyPassword>", Text());
        Assert.Equal("old", Settings().WebProxySettings.Password);
    }

    [Fact]
    public void ProxyFromSettingsAndChangeOnSave()
    {
        var s = ProxySettings(3128);
        var provider = new WebProxyProvider(s);
        var changed = 0;
        provider.ProxyChanged += (_, _) => changed++;

        var proxy = Assert.IsType<WebProxy>(provider.GetProxy());
        Assert.Equal(new Uri("http://127.0.0.1:3128/"), proxy.Address);
        var credentials = Assert.IsType<NetworkCredential>(proxy.Credentials);
        Assert.Equal(("bob", "s3cret"), (credentials.UserName, credentials.Password));
        // Saving raises ProxyChanged exactly once.
        s.Save();
        Assert.Equal(1, changed);
    }

    [Fact]
    public async Task HttpProviderGoesThroughProxySavedAfterItsCreation()
    {
        // The port is a short, so the ephemeral range (above 32767) is no use here.
        TcpListener? listener = null;
        // Random ports in 20000–32000 are tried until one is free; a port in use makes Start throw
        // SocketException, and the loop then tries another.
        while (listener == null)
            try { (listener = new TcpListener(IPAddress.Loopback, Random.Shared.Next(20000, 32000))).Start(); }
            catch (SocketException) { listener = null; }
        using var _ = listener;
        // Port 1 is only a starting value; the real port is set and saved after the HttpProvider
        // exists, so reaching the listener shows the provider picked up the saved change.
        var s = ProxySettings(1);
        var http = new HttpProvider(new WebProxyProvider(s));
        s.WebProxySettings.Port = (short)((IPEndPoint)listener.LocalEndpoint).Port;
        s.Save();

        // The .invalid host never resolves, so the request can only be answered through the proxy.
        var response = http.GetAsync(new Uri("http://eltador.invalid/x"));
        using var client = await listener.AcceptTcpClientAsync(new CancellationTokenSource(10000).Token);
        var stream = client.GetStream();
        // A request sent to a proxy carries the absolute URI in its request line, which is why the
        // full URL is expected.
        var requestLine = new StreamReader(stream).ReadLine();
        // The fake proxy answers with 204 and Connection: close, so the pending request completes
        // without a body.
        await stream.WriteAsync("HTTP/1.1 204 No Content\r\nConnection: close\r\n\r\n"u8.ToArray());
        Assert.Equal("GET http://eltador.invalid/x HTTP/1.1", requestLine);
        Assert.Equal(HttpStatusCode.NoContent, (await response).StatusCode);
    }
}
