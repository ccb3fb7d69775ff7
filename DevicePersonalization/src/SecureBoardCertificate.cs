/*
 * Holds an EC P-256 key pair, its X.509 certificate and optionally a client root CA certificate,
 * all built on the OpenSsl wrapper types. An instance is filled as a new CA certificate, as a
 * device certificate issued by another instance, or from files. The static factories construct an
 * instance, run the matching generate or load method, and dispose the partly filled instance if
 * that throws. The generate and load methods refuse to run once Certificate or PrivateKey is set,
 * so each instance is filled at most once. Static character filters clean subject fields, and
 * Dispose releases all three OpenSSL objects.
 */
using System;
using LocalizationLib;
using OpenSsl;

namespace DevicePersonalization
{
    internal class SecureBoardCertificate : IDisposable
    {
        public X509 Certificate { get; private set; }
        public EvpPKey PrivateKey { get; private set; }
        /// <summary>
        /// Set only by GenerateDeviceCertificate with setClientRootCa or by LoadClientRootCA, and
        /// each of them refuses if it is already set.
        /// </summary>
        public X509 ClientRootCA { get; private set; }

        /// <summary>
        /// ValidateCountry cuts filtered input to this many characters.
        /// </summary>
        public static int CountryLength => 2;

        private const string _validCountryChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string _validOrganizationChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789():.-, ";
        private const string _validCommonNameChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789():.- ";

        public static bool IsValidCountryCharacter(char c)
        {
            return _validCountryChars.IndexOf(c) >= 0;
        }

        /// <summary>
        /// allowPlaceHolders adds '{' and '}' to the set, which is the organization set minus the
        /// comma.
        /// </summary>
        public static bool IsValidCommonNameCharacter(char c, bool allowPlaceHolders)
        {
            return (allowPlaceHolders && "{}".IndexOf(c) >= 0) ||
                _validCommonNameChars.IndexOf(c) >= 0;
        }

        public static bool IsValidOrganizationCharacter(char c)
        {
            return _validOrganizationChars.IndexOf(c) >= 0;
        }

        public static string ValidateCountry(string text)
        {
            // Filtering runs before truncation and keeps case: "u.s.a" becomes "usa", then "us".
            // Shorter results are returned unpadded, so "1" gives an empty string.
            var valid = new string(Array.FindAll(text.ToCharArray(), IsValidCountryCharacter));
            return valid.Length > CountryLength ? valid.Substring(0, CountryLength) : valid;
        }

        public static string ValidateCommonName(string text, bool allowPlaceHolders)
        {
            // With placeholders, "Board {id}!" becomes "Board {id}"; without them, it becomes
            // "Board id".
            return new string(Array.FindAll(text.ToCharArray(), c => IsValidCommonNameCharacter(c, allowPlaceHolders)));
        }

        public static string ValidateOrganization(string text)
        {
            return new string(Array.FindAll(text.ToCharArray(), IsValidOrganizationCharacter));
        }

        public static SecureBoardCertificate CreateCertificateAuthority(string country, string commonName,
                string organization, string organizationUnit, int validDays)
        {
            var instance = new SecureBoardCertificate();

            // If generation fails, disposing the instance frees any key already created, and the
            // original exception is rethrown unchanged.
            try
            {
                instance.GenerateCertificateAuthority(country, commonName, organization, organizationUnit, validDays);
            }
            catch (Exception)
            {
                instance?.Dispose();
                throw;
            }

            return instance;
        }

        public static SecureBoardCertificate CreateDeviceCertificate(string country, string commonName,
                string organization, string organizationUnit, int validDays,
                SecureBoardCertificate ca, bool setClientRootCa = false)
        {
            var instance = new SecureBoardCertificate();

            try
            {
                // ca must already hold a Certificate and PrivateKey, because both are used to
                // issue the new certificate.
                instance.GenerateDeviceCertificate(country, commonName, organization, organizationUnit, validDays, ca,
                    setClientRootCa);
            }
            catch (Exception)
            {
                instance?.Dispose();
                throw;
            }

            return instance;
        }

        public static SecureBoardCertificate LoadCertificate(string certFile, string keyFile, string password = null)
        {
            var instance = new SecureBoardCertificate();

            try
            {
                instance.Load(certFile, keyFile, password);
            }
            catch (Exception)
            {
                instance?.Dispose();
                throw;
            }

            return instance;
        }

        public void GenerateCertificateAuthority(string country, string commonName,
                string organization, string organizationUnit, int validDays)
        {
            // Both guards keep an existing key and certificate from being silently replaced.
            if (Certificate != null)
                throw new InvalidOperationException();
            if (PrivateKey != null)
                throw new InvalidOperationException();

            // The EC key lives only inside this block, and the instance keeps only the EvpPKey it
            // was assigned to.
            using (var k = EcKey.Generate(EcKey.Curve.PRIME256V1))
            {
                PrivateKey = new EvpPKey();
                PrivateKey.AssignKey(k);

                // The serial is 20 random bytes from the system cryptographic generator.
                var serialNumberBytes = new byte[20];
                using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                    rng.GetBytes(serialNumberBytes);
                // BigInteger reads the bytes little-endian as two's complement: clearing the top
                // bit keeps the serial positive and within the 20 octets a certificate allows.
                serialNumberBytes[serialNumberBytes.Length - 1] &= 0x7F;

                // Only the new key is passed here. With an offset of 0, validity starts now and
                // lasts validDays.
                Certificate = X509.GenerateCACertificate(PrivateKey, new System.Numerics.BigInteger(serialNumberBytes),
                    commonName, validDays,
                    0, // no offset from now
                    country, organization, organizationUnit);
            }
        }

        public void GenerateDeviceCertificate(string country, string commonName,
            string organization, string organizationUnit, int validDays,
            SecureBoardCertificate ca, bool setClientRootCa = false)
        {
            if (Certificate != null)
                throw new InvalidOperationException();
            if (PrivateKey != null)
                throw new InvalidOperationException();
            // A device certificate may not replace a client root CA that is already loaded.
            if (setClientRootCa && ClientRootCA != null)
                throw new InvalidOperationException();

            using (var k = EcKey.Generate(EcKey.Curve.PRIME256V1))
            {
                PrivateKey = new EvpPKey();
                PrivateKey.AssignKey(k);

                var serialNumberBytes = new byte[20];
                using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                    rng.GetBytes(serialNumberBytes);
                // BigInteger reads the bytes little-endian as two's complement: clearing the top
                // bit keeps the serial positive and within the 20 octets a certificate allows.
                serialNumberBytes[serialNumberBytes.Length - 1] &= 0x7F;

                // The new public key is certified by ca.Certificate and ca.PrivateKey. If this
                // throws, PrivateKey stays set, so the instance cannot be reused and should be
                // disposed.
                Certificate = X509.GenerateCertificate(PrivateKey, ca.Certificate, ca.PrivateKey,
                    new System.Numerics.BigInteger(serialNumberBytes),
                    commonName, validDays,
                    0, // no offset from now
                    country, organization, organizationUnit);
            }

            // Set only after issuing succeeds, so a failed issue leaves ClientRootCA untouched.
            if (setClientRootCa)
                ClientRootCA = ca.Certificate.Clone();
        }

        public void Save(string certFile, string keyFile, string password = null)
        {
            if (Certificate == null)
                throw new InvalidOperationException();
            if (PrivateKey == null)
                throw new InvalidOperationException();

            Certificate.ToFile(certFile);
            // A null password is passed on as an empty string.
            PrivateKey.PrivateKeyToFile(keyFile, password ?? string.Empty);
        }

        public void Load(string certFile, string keyFile, string password = null)
        {
            if (Certificate != null)
                throw new InvalidOperationException();
            if (PrivateKey != null)
                throw new InvalidOperationException();

            try
            {
                // The key is read before the certificate. If the certificate read then fails,
                // PrivateKey stays set, and a second Load call throws InvalidOperationException.
                PrivateKey = EvpPKey.FromFile(keyFile, password ?? string.Empty);
            }
            catch (OpenSslException e)
            {
                // An OpenSSL "bad decrypt" reason is turned into a localized wrong-password
                // message that keeps the original as inner exception. Other OpenSSL errors
                // propagate as they are.
                if (e.Errors.Exists(err => err.Reason == "bad decrypt"))
                {
                    throw new Exception(Localization._("Private key decryption failed.\nWrong password?"), e);
                }
                throw;
            }

            // Only the certificate that X509.FromFile1st returns is kept.
            Certificate = X509.FromFile1st(certFile);
        }

        public void LoadClientRootCA(string certFile)
        {
            if (ClientRootCA != null)
                throw new InvalidOperationException();

            ClientRootCA = X509.FromFile1st(certFile);
        }

        #region Dispose pattern

        /// <summary>
        /// This flag makes repeated Dispose calls do nothing.
        /// </summary>
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // When disposing is false, nothing is released, and the class declares no
                // finalizer.
                if (disposing)
                {
                    Certificate?.Dispose();
                    PrivateKey?.Dispose();
                    ClientRootCA?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // Finalization is suppressed because the managed wrappers were already released above.
            GC.SuppressFinalize(this);
        }

        #endregion Dispose pattern
    }
}
