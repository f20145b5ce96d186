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

        /// <param name="hostKey">The SHA256 fingerprint of the host's key as "ssh-keygen -lf"
        /// prints it ("SHA256:..."); a host with any other key is refused before the password is
        /// sent.</param>
        public SshTunnelService(string host, int sshPort, string user, string password, string hostKey,
                                uint localPort, uint remotePort)
        {
            _client = new SshClient(host, sshPort, user, password);
            _client.HostKeyReceived += (_, e) => e.CanTrust = "SHA256:" + e.FingerPrintSHA256 == hostKey;
            try
            {
                // A failed connection throws before any port is added.
                _client.Connect();

                _port = new ForwardedPortLocal("127.0.0.1", localPort, "127.0.0.1", remotePort);
                _client.AddForwardedPort(_port);
                _port.Start();
            }
            catch
            {
                // No instance reaches the caller, so the connection is closed here.
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            _port?.Stop();
            _client?.Disconnect();
            _client?.Dispose();
        }
    }
}
