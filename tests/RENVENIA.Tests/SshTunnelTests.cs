/*
 * These tests run SshTunnelService against a live SSH server whose host, port, user, password and
 * expected host key come from environment variables with local defaults. One test forwards a free
 * loopback port to the database port and runs a query through it. The others check that a wrong
 * password or host key throws, and that a local port already in use throws without leaving an SSH
 * connection open.
 */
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
    private static readonly string HostKey = Env("RENVENIA_SSH_HOSTKEY", "");

    private static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

    /// <summary>
    /// Binding port 0 lets the OS pick a free port, which is then released. Another process could
    /// take it before the tunnel binds.
    /// </summary>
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
        // The database port read from the test connection string becomes the remote end of the
        // tunnel.
        var db = new MySqlConnectionStringBuilder(DbTest.Cs);
        var localPort = FreePort();
        using var tunnel = new SshTunnelService(Host, Port, User, Password, HostKey, localPort, db.Port);
        // The client is pointed at the local end of the tunnel. Pooling is off so that closing the
        // connection really closes it before the tunnel is disposed.
        db.Server = "127.0.0.1";
        db.Port = localPort;
        db.Pooling = false;
        using var conn = new MySqlConnection(db.ConnectionString);
        conn.Open();
        Assert.Equal(1, Convert.ToInt32(new MySqlCommand("SELECT 1", conn).ExecuteScalar()));
    }

    [Fact]
    public void Tunnel_ThrowsOnWrongPasswordOrHostKey()
    {
        // Appending "x" spoils first the password and then the host key, so the remote port 3306
        // is never reached.
        Assert.Throws<SshAuthenticationException>(() => new SshTunnelService(Host, Port, User, Password + "x", HostKey, FreePort(), 3306));
        Assert.Throws<SshConnectionException>(() => new SshTunnelService(Host, Port, User, Password, HostKey + "x", FreePort(), 3306));
    }

    /// <summary>Established TCP connections to the SSH server's port, from any process.</summary>
    private static int SshConnections() => new[] { "/proc/net/tcp", "/proc/net/tcp6" }.SelectMany(f => File.ReadLines(f).Skip(1))
        .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        .Count(f => f[2].EndsWith($":{Port:X4}") && f[3] == "01");

    [Fact]
    public void Tunnel_ThrowsAndDisconnectsWhenLocalPortIsTaken()
    {
        // This listener holds a loopback port, so the tunnel's local bind has to fail.
        var taken = new TcpListener(IPAddress.Loopback, 0);
        taken.Start();
        // In /proc/net/tcp the third field is the remote address, ending in the port as four hex
        // digits, and a fourth field of "01" means established. For example, port 2222 appears as
        // ":08AE". This only works on Linux.
        var before = SshConnections();
        Assert.ThrowsAny<SocketException>(() => new SshTunnelService(Host, Port, User, Password, HostKey,
            (uint)((IPEndPoint)taken.LocalEndpoint).Port, 3306));
        // An unchanged count shows that the failed constructor closed the SSH session it had
        // opened.
        Assert.Equal(before, SshConnections());
        taken.Stop();
    }
}
