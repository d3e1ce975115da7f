/*
 * Tests the online login of LicenseManager against a local LicenseServer listening on a free
 * loopback port, first while it answers and then after it has stopped. The server address goes
 * into an environment variable before the first use of LicenseManager.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using valdaDor.Shared;
using Xunit;

namespace ValdaDor.Tests;

public class OnlineLicenceTests
{
    /// <summary>
    /// Chosen once for the whole class, so the address LicenseManager reads first stays right for
    /// every test.
    /// </summary>
    static readonly int Port = FreePort();

    // LicenseManager reads the server's address once, when it is first used.
    public OnlineLicenceTests() => Environment.SetEnvironmentVariable("VALDADOR_SUPABASE_URL", $"http://127.0.0.1:{Port}");

    [Fact]
    public async Task TheServerRefusesTheSignInAndOnceStoppedTheLoginIsANetworkError()
    {
        // The local server refuses the sign-in, so the login fails with the credentials message
        // rather than a network error.
        HttpListener server = LicenseServer.Start(Port);
        var (success, message) = await LicenseManager.LoginAsync("ana@example.com", "clave");
        server.Stop();

        Assert.False(success);
        Assert.Equal("Credenciales incorrectas.", message);
        // A refused login must leave no premium module active.
        Assert.False(LicenseManager.IsPremiumActive("Arquitectura"));

        (success, message) = await LicenseManager.LoginAsync("ana@example.com", "clave");
        // With the server stopped the request itself fails, and the message carries a
        // network-error prefix.
        Assert.False(success);
        Assert.StartsWith("Error de red o servidor: ", message);
    }

    [Fact]
    public void HardwareIdIs64LowerCaseHexCharactersAndStaysTheSame()
    {
        string id = LicenseManager.GetHardwareId();
        Assert.Matches("^[0-9a-f]{64}$", id);
        Assert.Equal(id, LicenseManager.GetHardwareId());
    }

    static int FreePort()
    {
        // Binding to port 0 lets the system choose a free port; the probe is stopped so
        // LicenseServer can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
