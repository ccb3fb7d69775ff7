using System.IO;
using System.Linq;
using System.Security.Cryptography;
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

                var ex = Assert.Throws<OpenSslException>(() => EvpPKey.FromFile(keyFile, "wrong"));
                Assert.Contains(ex.Errors, e => e.Reason == "bad decrypt");
            }
        }
    }
}
