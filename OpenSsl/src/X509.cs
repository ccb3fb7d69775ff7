/*
 * Wraps a native OpenSSL X509 certificate in a disposable object that copies subject, issuer,
 * SHA-256 fingerprint, CA flag and validity dates into read-only properties when it is built.
 * Certificates enter through the constructor: directly from a pointer, from DER or PEM data parsed
 * out of an in-memory BIO, or from Generate, which builds and signs a new certificate.
 * Serialization runs the other way through a memory BIO, whose pending bytes are drained into a
 * managed array. Native stays usable until Dispose frees and zeroes it. The cached properties stay
 * readable after that, but Clone and the To* methods read Native.
 */
using System;
using System.Runtime.InteropServices;

using static OpenSsl.Native;
using static OpenSsl.Native.X509V3ExtensionNid;
using static OpenSsl.Native.X509NameEntryType;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;

using System.Globalization;
using System.Numerics;

#pragma warning disable CA1819 // Properties should not return arrays
namespace OpenSsl
{
    public class X509 : IDisposable
    {
        /// <summary>
        /// Takes ownership of the pointer, because Dispose frees it. A caller holding a borrowed
        /// pointer must add a reference first, as Clone does.
        /// </summary>
        public X509(IntPtr native)
        {
            Native = ExpectNonNull(native);

            var subjectName = ExpectNonNull(X509_get_subject_name(Native));

            // With a null buffer, OpenSSL allocates the one-line text itself. That is why it is
            // copied into a managed string and released with OPENSSL_free in the finally block,
            // even if marshalling fails.
            var subjectNameOneLine = ExpectNonNull(X509_NAME_oneline(subjectName, IntPtr.Zero, 0));
            try
            {
                SubjectName = Marshal.PtrToStringAnsi(subjectNameOneLine);
            }
            finally
            {
                OPENSSL_free(subjectNameOneLine);
            }

            // X509_digest fills at most EVP_MAX_MD_SIZE bytes and reports the real length in len,
            // which is 32 for SHA-256. The buffer is then trimmed to those len bytes.
            var len = 0;
            var buf = new byte[EVP_MAX_MD_SIZE];
            ExpectSuccess(X509_digest(native, EVP_sha256(), buf, ref len));
            FingerprintSha256 = buf.Take(len).ToArray();
            // X509_check_ca returns 0 for a non-CA certificate and a positive value for each kind
            // of CA, so any positive result sets IsCA.
            IsCA = X509_check_ca(Native) > 0;

            // Some common fields that people may want to query
            CommonName = GetSubjectNameEntry(subjectName, "CN");
            // Each lookup yields null when the field is absent, so a certificate without C, O or
            // OU leaves that property null.
            Country = GetSubjectNameEntry(subjectName, "C");
            Organisation = GetSubjectNameEntry(subjectName, "O");
            OrganisationUnit = GetSubjectNameEntry(subjectName, "OU");

            // Unlike the subject, a missing issuer is allowed here and simply leaves IssuerName
            // null.
            var issuerName = X509_get_issuer_name(Native);
            if (issuerName != IntPtr.Zero)
            {
                var issuerNameOneLine = ExpectNonNull(X509_NAME_oneline(issuerName, IntPtr.Zero, 0));
                try
                {
                    IssuerName = Marshal.PtrToStringAnsi(issuerNameOneLine);
                }
                finally
                {
                    OPENSSL_free(issuerNameOneLine);
                }
            }

            // Both times are turned into text by OpenSSL and parsed back, so the resulting
            // DateTime values are in UTC.
            NotBefore = GetDateTimeFromAsn1Time(ExpectNonNull(X509_get0_notBefore(Native)));
            NotAfter = GetDateTimeFromAsn1Time(ExpectNonNull(X509_get0_notAfter(Native)));
        }

        public string CommonName { get; }

        public string Country { get; }

        public byte[] FingerprintSha256 { get; }

        public string IssuerName { get; }

        /// <summary>
        /// The setter is private only so that Dispose can clear the pointer after freeing it.
        /// </summary>
        public IntPtr Native { get; private set; }

        public DateTime NotAfter { get; }

        public DateTime NotBefore { get; }

        public string Organisation { get; }

        public string OrganisationUnit { get; }

        public string SubjectName { get; }

        public bool IsCA { get; }

        /// <summary>
        /// Raises the native reference count before wrapping the pointer. The clone and the
        /// original then share one certificate, and each Dispose drops one reference. The clone
        /// re-reads every property from that shared pointer.
        /// </summary>
        public X509 Clone()
        {
            var native = ExpectNonNull(Native);
            if (X509_up_ref(native) != 1)
            {
                throw new OpenSslException();
            }
            return new X509(native);
        }

        /// <summary>
        /// Reads DER certificates from the BIO one after another until d2i_X509_bio returns null,
        /// whether at the end of the data or at bytes it cannot parse. An empty array therefore
        /// gives an empty list.
        /// </summary>
        public static List<X509> FromDERBytes(byte[] der)
        {
            var ret = new List<X509>();
            IntPtr x509 = IntPtr.Zero;
            IntPtr bio = ExpectNonNull(BIO_new(BIO_s_mem()));

            BIO_write(bio, der, der.Length);
            while ((x509 = d2i_X509_bio(bio, IntPtr.Zero)) != IntPtr.Zero)
            {
                ret.Add(new X509(x509));
            }
            BIO_free(bio);
            return ret;
        }

        /// <summary>
        /// The text is ASCII-encoded before parsing, so any non-ASCII character becomes '?'.
        /// PEM_read_bio_X509 gets no password callback and is called repeatedly, so a chain of
        /// several PEM blocks yields one X509 per block.
        /// </summary>
        public static List<X509> FromPEMString(string pem)
        {
            var ret = new List<X509>();

            IntPtr bio = ExpectNonNull(BIO_new(BIO_s_mem()));

            var data = Encoding.ASCII.GetBytes(pem);
            BIO_write(bio, data, data.Length);
            IntPtr x509;
            while ((x509 = PEM_read_bio_X509(bio, IntPtr.Zero, null, IntPtr.Zero)) != IntPtr.Zero)
            {
                ret.Add(new X509(x509));
            }

            BIO_free(bio);
            return ret;
        }

        /// <summary>
        /// Only a name ending in ".der", in any letter case, is read as binary DER. Any other name,
        /// such as "chain.pem" or "ca.crt", is read as PEM text.
        /// </summary>
        public static List<X509> FromFile(string filename)
        {
            if (filename.EndsWith(".der", StringComparison.OrdinalIgnoreCase))
            {
                var bytes = File.ReadAllBytes(filename);
                return FromDERBytes(bytes);
            }
            else
            {
                var pemstring = File.ReadAllText(filename);
                return FromPEMString(pemstring);
            }
        }

        /// <summary>
        /// Returns the first certificate and disposes the rest. For a file holding three
        /// certificates, two are disposed. If the file holds none, list[0] throws
        /// ArgumentOutOfRangeException and nothing is returned.
        /// </summary>
        public static X509 FromFile1st(string filename)
        {
            List<X509> list = null;
            X509 ret = null;
            try
            {
                list = FromFile(filename);
                ret = list[0];
            }
            finally
            {
                if (list != null)
                {
                    foreach (var cert in list)
                    {
                        if (cert != ret)
                        {
                            cert.Dispose();
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds a self-signed CA. With no CA certificate or CA key, Generate uses the new subject
        /// as issuer and signs with pkey. The extensions add a hashed subject key identifier, an
        /// authority key identifier and a critical CA:TRUE basic constraint.
        /// </summary>
        public static X509 GenerateCACertificate(EvpPKey pkey, BigInteger serialNumber, string commonName, int validDays, int validSeconds, string country, string organisation, string organisationUnit)
        {
            return Generate(pkey, null, null, serialNumber, commonName, validDays, validSeconds, country, organisation, organisationUnit, new Dictionary<X509V3ExtensionNid, string>
            {
                { subject_key_identifier, "hash" },
                { authority_key_identifier, "keyid:always" },
                { basic_constraints, "critical,CA:TRUE" }
            });
        }

        /// <summary>
        /// Issued by caCertificate's subject and signed with caKey. The only extension is a subject
        /// alternative name built from the common name, so a commonName x gives "DNS:x".
        /// </summary>
        public static X509 GenerateCertificate(EvpPKey pubkey, X509 caCertificate, EvpPKey caKey, BigInteger serialNumber, string commonName, int validDays, int validSeconds, string country, string organisation, string organisationUnit)
        {
            return Generate(pubkey, caCertificate, caKey, serialNumber, commonName, validDays, validSeconds, country, organisation, organisationUnit, new Dictionary<X509V3ExtensionNid, string>
            {
                { subject_alt_name, "DNS:" + commonName }
            });
        }

        /// <summary>
        /// Zeroing Native after the free means a repeated Dispose hands X509_free a zero pointer
        /// rather than one already freed.
        /// </summary>
        public void Dispose()
        {
            X509_free(Native);
            Native = IntPtr.Zero;
        }

        public Byte[] ToDERBytes()
        {
            IntPtr bio = IntPtr.Zero;
            try
            {
                bio = ExpectNonNull(BIO_new(BIO_s_mem()));
                // The encoder writes into the memory BIO. BIO_ctrl_pending then gives the exact
                // byte count to read back, and a short read is treated as failure.
                if (i2d_X509_bio(bio, Native) != 1)
                {
                    throw new OpenSslException();
                }
                var n = (int)BIO_ctrl_pending(bio);
                var data = new Byte[n];
                if (BIO_read(bio, data, n) < n)
                {
                    throw new OpenSslException();
                }

                return data;
            }
            finally
            {
                BIO_free(bio);
            }
        }

        public string ToPEMString()
        {
            IntPtr bio = IntPtr.Zero;
            try
            {
                bio = ExpectNonNull(BIO_new(BIO_s_mem()));
                // Same drain-the-BIO pattern as ToDERBytes. The PEM output is base64 with header
                // lines, so ASCII decoding keeps every byte.
                if (PEM_write_bio_X509(bio, Native) != 1)
                {
                    throw new OpenSslException();
                }

                var n = (int)BIO_ctrl_pending(bio);
                var data = new Byte[n];
                if (BIO_read(bio, data, n) < n)
                {
                    throw new OpenSslException();
                }

                return Encoding.ASCII.GetString(data);
            }
            finally
            {
                BIO_free(bio);
            }
        }

        /// <summary>
        /// Chooses the format by the same ".der" rule as FromFile. In both branches an existing
        /// file is overwritten.
        /// </summary>
        public void ToFile(string filename)
        {
            if (filename.EndsWith(".der", StringComparison.OrdinalIgnoreCase))
            {
                using (var writer = new BinaryWriter(File.Open(filename, FileMode.Create)))
                {
                    writer.Write(ToDERBytes());
                }
            }
            else
            {
                using (var writer = new StreamWriter(filename))
                {
                    writer.Write(ToPEMString());
                }
            }
        }

        /// <summary>
        /// Returns the slash-separated one-line subject captured in the constructor, which still
        /// works after Dispose.
        /// </summary>
        public override String ToString()
        {
            return SubjectName;
        }

        /// <summary>
        /// The fields are filled in order: version, key, serial, validity, names, extensions.
        /// Signing comes last because the signature covers every field set before it. On any
        /// failure, the catch frees the half-built certificate and rethrows. On success, ownership
        /// passes to the returned wrapper.
        /// </summary>
        private static X509 Generate(EvpPKey pubkey, X509 caCertificate, EvpPKey caKey, BigInteger serial, string commonName, int validDays, int validSeconds, string country, string organisation, string organisationUnit, Dictionary<X509V3ExtensionNid, string> x509v3Extensions = null)
        {
            var x509 = IntPtr.Zero;
            var bn = IntPtr.Zero;
            try
            {
                x509 = ExpectNonNull(X509_new());

                if (X509_set_version(x509, X509Version.V3) != 1)
                {
                    throw new OpenSslException();
                }

                if (X509_set_pubkey(x509, pubkey.Native) != 1)
                {
                    throw new OpenSslException();
                }

                // BigInteger.ToByteArray is little-endian two's complement, while BN_bin2bn
                // expects big-endian unsigned bytes. For example, 128 gives {0x80,0x00}, which
                // reverses to {0x00,0x80}, which reads as 128.
                var data = serial.ToByteArray();
                Array.Reverse(data);
                bn = ExpectNonNull(BN_bin2bn(data, data.Length, IntPtr.Zero));
                // Writes the value into the certificate's existing serial number field instead of
                // creating a separate ASN.1 integer.
                ExpectNonNull(BN_to_ASN1_INTEGER(bn, X509_get_serialNumber(x509)));

                // A null time pointer makes X509_time_adj_ex start from the current time.
                // notBefore is therefore now, and notAfter is now plus validDays days and
                // validSeconds seconds; for example, 30 and 0 give thirty days.
                ExpectNonNull(X509_time_adj_ex(X509_getm_notBefore(x509), 0, 0, IntPtr.Zero));
                ExpectNonNull(X509_time_adj_ex(X509_getm_notAfter(x509), validDays, validSeconds, IntPtr.Zero));

                var subject = ExpectNonNull(X509_get_subject_name(x509));
                // Entries are appended in the order C, O, CN, then OU, and that order shows up in
                // SubjectName. Country, organisation and commonName must be non-null because
                // Encoding.GetBytes rejects null; only OU is skipped when null or empty.
                X509Name_add_text_entry(subject, "C", country);
                X509Name_add_text_entry(subject, "O", organisation);
                X509Name_add_text_entry(subject, "CN", commonName);
                if (organisationUnit != null && organisationUnit.Length > 0)
                {
                    X509Name_add_text_entry(subject, "OU", organisationUnit);
                }

                // Without a CA certificate the issuer is the new certificate's own subject, which
                // makes it self-signed.
                var issuer = caCertificate != null ? X509_get_subject_name(caCertificate.Native) : subject;
                if (X509_set_issuer_name(x509, issuer) != 1)
                {
                    throw new OpenSslException();
                }

                // The context has no configuration database, so extension values must be literal
                // strings. The new certificate fills both the issuer and subject slots.
                X509V3_CTX x509v3ctx = new X509V3_CTX();
                X509V3_set_ctx_nodb(ref x509v3ctx);
                X509V3_set_ctx(ref x509v3ctx, x509, x509, IntPtr.Zero, IntPtr.Zero, 0);

                if (x509v3Extensions != null)
                {
                    foreach (var item in x509v3Extensions)
                    {
                        IntPtr ext = IntPtr.Zero;
                        try
                        {
                            // Each entry is built from its text value and appended at the end
                            // (index -1). X509_add_ext stores its own copy, so the local extension
                            // is freed in the finally block whether or not adding succeeded.
                            ext = ExpectNonNull(X509V3_EXT_conf_nid(IntPtr.Zero, ref x509v3ctx, item.Key, item.Value));
                            if (X509_add_ext(x509, ext, -1) == 0)
                            {
                                throw new OpenSslException();
                            }
                        }
                        finally
                        {
                            X509_EXTENSION_free(ext);
                        }
                    }
                }
                // Uses the CA key when one is given, and otherwise the certificate's own key.
                var signingKey = caKey ?? pubkey;
                if (X509_sign(x509, signingKey.Native, EVP_sha256()) == 0)
                {
                    throw new OpenSslException();
                }

                return new X509(x509);
            }
            catch
            {
                X509_free(x509);
                throw;
            }
            finally
            {
                BN_clear_free(bn);
            }
        }

        /// <summary>
        /// Values are passed as UTF-8 bytes with MBSTRING_UTF8. Location -1 appends the entry, and
        /// set 0 puts it in a new RDN rather than merging it into the previous one.
        /// </summary>
        private static void X509Name_add_text_entry(IntPtr name, string field, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            if (X509_NAME_add_entry_by_txt(name, field, MBSTRING_UTF8, bytes, bytes.Length, -1, 0) != 1)
            {
                throw new OpenSslException();
            }
        }

        private DateTime GetDateTimeFromAsn1Time(IntPtr asn1time)
        {
            IntPtr bio = IntPtr.Zero;
            string str = null;
            try
            {
                bio = ExpectNonNull(BIO_new(BIO_s_mem()));

                // ASN1_TIME_print writes text of the form month, day, time, year, then GMT, into
                // the memory BIO.
                if (ASN1_TIME_print(bio, asn1time) != 1)
                {
                    throw new OpenSslException();
                }
                var n = (int)BIO_ctrl_pending(bio);
                var data = new Byte[n];
                if (BIO_read(bio, data, n) < n)
                {
                    throw new OpenSslException();
                }
                str = Encoding.ASCII.GetString(data);
            }
            finally
            {
                BIO_free(bio);
            }

            // OpenSSL pads the day to two characters with a space, so day 5 follows the month with
            // two spaces and matches the first pattern, while day 15 matches the second. The
            // backslash stops M in GMT from being read as a month specifier. The style flags make
            // the result a UTC DateTime.
            return DateTime.ParseExact(str, new[]
            {
                // We actually expect this format to contain double space after "Jan" for some reason
                @"MMM  d HH:mm:ss yyyy G\MT",
                @"MMM dd HH:mm:ss yyyy G\MT",
            }, new DateTimeFormatInfo(),
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// Maps a short name such as "CN" to a NID and returns the first matching entry's text. Any
        /// missing step, whether an unknown name, no entry or no data, returns null instead of
        /// throwing.
        /// </summary>
        private string GetSubjectNameEntry(IntPtr subjectName, string txt)
        {
            var nid = OBJ_txt2nid(txt);
            if (nid == NID_undef)
            {
                return null;
            }
            // A start position of -1 searches from the beginning, so despite its name, lastpos
            // holds the first match.
            var lastpos = X509_NAME_get_index_by_NID(subjectName, nid, -1);
            if (lastpos < 0)
            {
                return null;
            }
            var entry = X509_NAME_get_entry(subjectName, lastpos);
            if (entry == IntPtr.Zero)
            {
                return null;
            }
            var data = X509_NAME_ENTRY_get_data(entry);
            if (data == IntPtr.Zero)
            {
                return null;
            }
            var stringData = ASN1_STRING_get0_data(data);
            if (stringData == IntPtr.Zero)
            {
                return null;
            }
            // The raw entry bytes are read as a UTF-8 string.
            var bytes = new byte[ASN1_STRING_length(data)];
            // ASN.1 string data is not null-terminated, so exactly ASN1_STRING_length bytes are
            // copied.
            Marshal.Copy(stringData, bytes, 0, bytes.Length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
