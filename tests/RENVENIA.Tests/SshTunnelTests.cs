using System.Net;
using System.Net.Sockets;
using Renci.SshNet.Common;

namespace RENVENIA.Tests;

/// <summary>Needs the sshd that .ci/run starts on 127.0.0.1:2222 with its tunnel user.</summary>
public class SshTunnelTests
{
    private static readonly string Host = Env("RENVENIA_SSH_HOST", "127.0.0.1");
    private static readonly int Port = int.Parse(Env("RENVENIA_SSH_PORT", "2222"));
    private static readonly string User = Env("RENVENIA_SSH_USER", "renvenia-ssh");
    private static readonly string Password = Env("RENVENIA_SSH_PASSWORD", "renvenia");

    private static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

    private static uint FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return (uint)port;
    }

    [Fact]
    public void Tunnel_ForwardsLocalPortToMariaDb()
    {
        var db = new MySqlConnectionStringBuilder(DbTest.Cs);
        var localPort = FreePort();
        using var tunnel = new SshTunnelService(Host, Port, User, Password, localPort, db.Port);
        db.Server = "127.0.0.1";
        db.Port = localPort;
        db.Pooling = false;
        using var conn = new MySqlConnection(db.ConnectionString);
        conn.Open();
        Assert.Equal(1, Convert.ToInt32(new MySqlCommand("SELECT 1", conn).ExecuteScalar()));
    }

    [Fact]
    public void Tunnel_ThrowsOnWrongPassword()
        => Assert.Throws<SshAuthenticationException>(() => new SshTunnelService(Host, Port, User, Password + "x", FreePort(), 3306));
}
