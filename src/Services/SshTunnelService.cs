using Renci.SshNet;

namespace RENVENIA.Services
{
    /// <summary>
    /// Forwards a loopback port on this machine to a loopback port on the SSH host, for as long as
    /// the instance lives.
    /// </summary>
    public sealed class SshTunnelService : IDisposable
    {
        private readonly SshClient _client;
        private readonly ForwardedPortLocal _port;

        public SshTunnelService(string host, int sshPort, string user, string password,
                                uint localPort, uint remotePort)
        {
            _client = new SshClient(host, sshPort, user, password);
            // A failed connection throws from the constructor before any port is added.
            _client.Connect();

            _port = new ForwardedPortLocal("127.0.0.1", localPort, "127.0.0.1", remotePort);
            _client.AddForwardedPort(_port);
            _port.Start();
        }

        public void Dispose()
        {
            _port?.Stop();
            _client?.Disconnect();
            _client?.Dispose();
        }
    }
}
