using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using OpenSsl;
using Xunit;

namespace Tests.Libraries
{
    public class OpenSslTests
    {
        private static EvpPKey NewKey()
        {
            var pkey = new EvpPKey();
            using (var ecKey = EcKey.Generate(EcKey.Curve.PRIME256V1))
                pkey.AssignKey(ecKey);
            return pkey;
        }

        [Fact]
        public void CaSignsCertificate_KeyRoundTripsThroughPasswordPem()
        {
            using (var caKey = NewKey())
            using (var ca = X509.GenerateCACertificate(caKey, 1, "Test CA", 30, 0, "CH", "Org", "Unit"))
            using (var userKey = NewKey())
            using (var cert = X509.GenerateCertificate(userKey, ca, caKey, 2, "User", 10, 0, "DE", "Org", "Unit"))
            {
                Assert.True(ca.IsCA);
                Assert.False(cert.IsCA);
                Assert.Equal(ca.SubjectName, cert.IssuerName);
                Assert.Equal("User", cert.CommonName);
                // The fingerprint is the SHA-256 of the certificate's DER encoding.
                Assert.Equal(SHA256.Create().ComputeHash(cert.ToDERBytes()), cert.FingerprintSha256);

                var certFile = Path.GetTempFileName();
                var keyFile = Path.GetTempFileName();
                cert.ToFile(certFile);
                userKey.PrivateKeyToFile(keyFile, "secret");
                Assert.Contains("ENCRYPTED", File.ReadAllText(keyFile));

                using (var loaded = X509.FromFile1st(certFile))
                    Assert.Equal(cert.FingerprintSha256, loaded.FingerprintSha256);
                using (var loadedKey = EvpPKey.FromFile(keyFile, "secret"))
                    Assert.Equal(userKey.PrivateKeyToPEMString("x").Length, loadedKey.PrivateKeyToPEMString("x").Length);

                // Mostly "bad decrypt"; about one wrong key in 256 still ends in valid padding and
                // fails in the key's decoding instead.
                Assert.NotEmpty(Assert.Throws<OpenSslException>(() => EvpPKey.FromFile(keyFile, "wrong")).Errors);
            }
        }

        /// <summary>A TLS 1.3 peer (python3) that sends size bytes in one record, then closes or waits for the client to close.</summary>
        private static Process Peer(int size, bool close, out int port)
        {
            var ca = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "device", "factory_ca");
            // num_tickets=0 stops session tickets after the handshake, leaving the payload as the
            // only record to read. Port 0 lets the system pick a free port, which is printed.
            var script = "import socket,ssl;c=ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER);c.load_cert_chain('" + ca + ".pem','" + ca + ".key');c.num_tickets=0;"
                + "s=socket.create_server(('127.0.0.1',0));print(s.getsockname()[1],flush=True);t=c.wrap_socket(s.accept()[0],server_side=True);t.sendall(b'x'*" + size + ");"
                + (close ? "t.close()" : "t.recv(1)");
            var peer = Process.Start(new ProcessStartInfo("python3", "-c \"" + script + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the peer prints its port, so it is listening before TcpClient connects.
            port = int.Parse(peer.StandardOutput.ReadLine());
            return peer;
        }

        [Fact]
        public void TlsRecordLongerThan256BytesIsReadWhole()
        {
            using (var peer = Peer(1000, false, out int port))
            using (var tcp = new TcpClient("127.0.0.1", port))
            using (var tls = new TlsStream(tcp.GetStream()))
            {
                tls.Handshake();
                var buffer = new byte[1000];
                int got = 0, n;
                // The read runs in a task, so a read stuck on part of the 1000-byte record fails
                // by timeout instead of hanging the run.
                var reading = Task.Run(() => { while (got < buffer.Length && (n = tls.Read(buffer, got, buffer.Length - got)) > 0) got += n; });
                Assert.True(reading.Wait(10000), $"{got} of 1000 bytes read");
            }
        }

        [Fact]
        public void DataSentBeforeThePeerClosesIsStillRead()
        {
            using (var peer = Peer(100, true, out int port))
            using (var tcp = new TcpClient("127.0.0.1", port))
            using (var tls = new TlsStream(tcp.GetStream()))
            {
                tls.Handshake();
                // Waits until the stream has seen the close, so the data is read with the close
                // already behind it.
                Assert.True(SpinWait.SpinUntil(() => tls.Status == TlsStream.TlsStreamStatus.Finished, 10000));
                Assert.Equal(100, tls.Read(new byte[200], 0, 200));
            }
        }
    }
}
