/*
 * Exposes OpenSSL 1.1's libcrypto and libssl to managed code as P/Invoke imports, along with enums
 * and constants that copy the C values, a struct whose layout matches the native X509V3 context,
 * and delegate types for native callbacks. Callers use the raw imports and pass each result
 * through ExpectNonNull, ExpectSuccess or ExpectIOSuccess, which throw OpenSslException when the
 * native return signals failure. Several OpenSSL APIs are C macros with no exported symbol. The
 * wrappers at the end rebuild them as calls to BIO_ctrl or SSL_CTX_ctrl with the matching command
 * code. All members are static and hold no state.
 */
using System;
using System.Runtime.InteropServices;

namespace OpenSsl
{
    /// <summary>
    /// Has only static members, so it is never instantiated; native handles stay as IntPtr, and
    /// ownership and freeing are left to callers.
    /// </summary>
    internal class Native
    {
        /// <summary>
        /// Size, in bytes, of the largest digest OpenSSL can produce; allocate the X509_digest
        /// output buffer at least this large, and the ref length then reports the bytes actually
        /// written, for example 32 for SHA-256.
        /// </summary>
        public const int EVP_MAX_MD_SIZE = 64;
        /// <summary>
        /// Value OpenSSL returns from OBJ_txt2nid when the text matches no known object.
        /// </summary>
        public const int NID_undef = 0;

        /// <summary>
        /// Base library name for every libcrypto import; the runtime's native library probing adds
        /// the platform's file extension, so changing this one value retargets all those imports.
        /// </summary>
        private const string CRYPTODLLNAME = "libcrypto-1_1";

        /// <summary>
        /// Result codes from SSL_get_error; WANT_READ and WANT_WRITE mean the TLS engine needs more
        /// input from its read BIO or has output waiting to be drained before the call can be
        /// retried.
        /// </summary>
        public const int SSL_ERROR_NONE = 0;
        public const int SSL_ERROR_WANT_READ = 2;
        public const int SSL_ERROR_WANT_WRITE = 3;

        private const string SSLDLLNAME = "libssl-1_1";

        /*  Enums  */

        public enum BioCloseMode : int
        {
            /// <summary>
            /// BIO_CLOSE makes freeing the BIO also free the resource it wraps, while BIO_NOCLOSE
            /// leaves that resource to the caller.
            /// </summary>
            BIO_NOCLOSE = 0,
            BIO_CLOSE = 1,
        }

        public enum EcKeyAsn1Flag : int
        {
            /// <summary>
            /// With NAMED_CURVE, encoded keys and certificates identify the curve by its OID
            /// instead of writing out the full curve parameters.
            /// </summary>
            OPENSSL_EC_EXPLICIT_CURVE = 0,
            OPENSSL_EC_NAMED_CURVE = 1,
        }

        public enum EcKeyCurveNid : int
        {
            /* X9.62_prime256v1 aka secp256r1 */
            X9_62_prime256v1 = 415,
        }

        public enum PKeyKeyType : int
        {
            /// <summary>
            /// Key type that EVP_PKEY_assign_EC_KEY passes to EVP_PKEY_assign.
            /// </summary>
            EVP_PKEY_EC = 408,
        }

        [Flags]
        public enum SslConfCtxFlags : uint
        {
            /// <summary>
            /// CMDLINE makes SSL_CONF_cmd accept command-line style option names, and CLIENT marks
            /// the commands as applying to a client context.
            /// </summary>
            SSL_CONF_FLAG_CMDLINE = 0x1,
            SSL_CONF_FLAG_CLIENT = 0x4,
        }

        [Flags]
        public enum SslCtxMode : int
        {
            /// <summary>
            /// Used only through SSL_CTX_clear_mode here; with AUTO_RETRY cleared, SSL_read can
            /// return with WANT_READ after handling non-application records instead of retrying
            /// internally.
            /// </summary>
            SSL_MODE_AUTO_RETRY = 0x00000004,
        }

        public enum SslCtxOptions : int
        {
            /// <summary>
            /// Passed to SSL_CTX_set_options; permits TLS 1.3 session resumption using a pre-shared
            /// key alone, without an (EC)DHE exchange.
            /// </summary>
            SSL_OP_ALLOW_NO_DHE_KEX = 0x00000400,
        }

        public enum SslCtxProtoVersion : int
        {
            /// <summary>
            /// Protocol wire version handed to the min and max version setters; giving both setters
            /// this value limits the context to TLS 1.3.
            /// </summary>
            TLS1_3_VERSION = 0x0304,
        }

        [Flags]
        public enum SslCtxSessionCacheMode : int
        {
            /// <summary>
            /// Flags combine by OR, so CLIENT plus both NO_INTERNAL flags is 0x0301: client
            /// sessions are cached, but OpenSSL's internal cache is neither searched nor filled.
            /// </summary>
            SSL_SESS_CACHE_CLIENT = 0x0001,
            SSL_SESS_CACHE_NO_INTERNAL_LOOKUP = 0x0100,
            SSL_SESS_CACHE_NO_INTERNAL_STORE = 0x0200,
        }

        public enum SslCtxTlsExtMicroFragmentMode : uint
        {
            /// <summary>
            /// Passed unchanged to SSL_CTX_set_tlsext_micro_fragment as the mode value.
            /// </summary>
            TLSEXT_micro_fragment_disabled = 0x00,
            TLSEXT_micro_fragment_enabled = 0xff,
        }

        [Flags]
        public enum SslVerifyMode : int
        {
            /// <summary>
            /// Bit flags for SSL_set_verify; FAIL_IF_NO_PEER_CERT, CLIENT_ONCE and POST_HANDSHAKE
            /// apply to server mode and are ignored by a client.
            /// </summary>
            SSL_VERIFY_NONE = 0x00,
            SSL_VERIFY_PEER = 0x01,
            SSL_VERIFY_FAIL_IF_NO_PEER_CERT = 0x02,
            SSL_VERIFY_CLIENT_ONCE = 0x04,
            SSL_VERIFY_POST_HANDSHAKE = 0x08
        }

        public enum X509NameEntryType : int
        {
            /// <summary>
            /// Tells X509_NAME_add_entry_by_txt how to read the supplied bytes: as UTF-8 text or as
            /// plain ASCII.
            /// </summary>
            MBSTRING_UTF8 = 0x1000,
            MBSTRING_ASC = 0x1001,
        }

        public enum X509V3ExtensionNid : int
        {
            /// <summary>
            /// NIDs of certificate extensions that X509V3_EXT_conf_nid builds from a
            /// configuration-style value string.
            /// </summary>
            subject_key_identifier = 82,
            subject_alt_name = 85,
            basic_constraints = 87,
            authority_key_identifier = 90,
        }

        public enum X509Version : int
        {
            /// <summary>
            /// X.509 versions are stored zero-based, so V3 is encoded as 2, and extensions need V3.
            /// </summary>
            V1 = 0,
            V2 = 1,
            V3 = 2,
        }

        /*  Structs  */

        public struct X509V3_CTX
        {
            /// <summary>
            /// Field order and types must match the native struct, because it is passed by ref to
            /// X509V3_set_ctx and X509V3_EXT_conf_nid, which read and write these fields in place.
            /// </summary>
            public int flags;
            public IntPtr issuer_cert;
            public IntPtr subject_cert;
            public IntPtr subject_req;
            public IntPtr crl;
            public IntPtr db_meth;
            /// <summary>
            /// Cleared by X509V3_set_ctx_nodb, which leaves db_meth as it is.
            /// </summary>
            public IntPtr db;
            // Added in OpenSSL 3, which X509V3_set_ctx also clears.
            public IntPtr issuer_pkey;
        }

        /*  Delegate Types  */

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SSL_CTX_keylog_cb_func(IntPtr ssl, IntPtr line);

        /// <summary>
        /// preverify_ok is 1 if OpenSSL's own chain check passed and 0 otherwise; returning 0
        /// aborts the handshake when peer verification is on. Instances passed to native code must
        /// stay referenced for as long as OpenSSL may call them, or the garbage collector can
        /// reclaim the delegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SSL_verify_cb(int preverify_ok, IntPtr x509StoreCtx);

        /// <summary>
        /// Writes up to size password bytes into buf and returns the count written; rwflag is
        /// nonzero when the password will be used for encryption.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int pem_password_cb(IntPtr buf, int size, int rwflag, IntPtr userdata);

        /*  General Imports  */

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ASN1_STRING_get0_data(IntPtr asn1string);

        /// <summary>
        /// Pair with ASN1_STRING_get0_data to copy string contents, because the data need not be
        /// null-terminated.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ASN1_STRING_length(IntPtr asn1string);

        /// <summary>
        /// Writes readable text for the time into a BIO; read it back with BIO_ctrl_pending and
        /// BIO_read.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ASN1_TIME_print(IntPtr bio, IntPtr time);

        /// <summary>
        /// Number of bytes waiting in a memory BIO, suitable for sizing the buffer passed to
        /// BIO_read.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint BIO_ctrl_pending(IntPtr bio);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void BIO_free(IntPtr bio);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BIO_new(IntPtr biomethod);

        /// <summary>
        /// Returns the count of bytes actually read, which can be less than len, or a value of 0 or
        /// less when nothing was read.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int BIO_read(IntPtr b, byte[] buf, int len);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BIO_s_mem();

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int BIO_write(IntPtr b, byte[] buf, int len);

        /// <summary>
        /// Reads big-endian bytes; with IntPtr.Zero for bignum a new BIGNUM is allocated, which the
        /// caller releases with BN_clear_free.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BN_bin2bn(byte[] bytes, int len, IntPtr bignum);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void BN_clear_free(IntPtr bignum);

        /// <summary>
        /// When asn1integer is an existing object, such as the result of X509_get_serialNumber, the
        /// value is written into it in place.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BN_to_ASN1_INTEGER(IntPtr bignum, IntPtr asn1integer);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CRYPTO_free(IntPtr addr, string file, int line);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr d2i_X509_bio(IntPtr bio, IntPtr x509);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void EC_KEY_free(IntPtr eckey);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EC_KEY_generate_key(IntPtr eckey);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr EC_KEY_new_by_curve_name(EcKeyCurveNid nid);

        /// <summary>
        /// Allocates a buffer holding the encoded private key, stores its address in buf, and
        /// returns its length, or 0 on failure; release the buffer with OPENSSL_free.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EC_KEY_priv2buf(IntPtr eckey, ref IntPtr buf);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void EC_KEY_set_asn1_flag(IntPtr eckey, EcKeyAsn1Flag asn1_flag);

        /// <summary>
        /// Adds a reference, letting the caller keep its own handle after EVP_PKEY_assign takes
        /// over one reference.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EC_KEY_up_ref(IntPtr eckey);

        /// <summary>
        /// Writes a null-terminated description of the error code, truncated to fit len bytes.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ERR_error_string_n(uint e, byte[] buf, int len);

        /// <summary>
        /// Removes and returns the oldest code on this thread's error queue, or 0 when the queue is
        /// empty.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ERR_get_error();

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ERR_reason_error_string(uint e);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr EVP_aes_256_cbc();

        /// <summary>
        /// On success the EVP_PKEY owns key, so freeing pkey also releases it.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EVP_PKEY_assign(IntPtr pkey, PKeyKeyType type, IntPtr key);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void EVP_PKEY_free(IntPtr pkey);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr EVP_PKEY_new();

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr EVP_sha256();

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int i2d_X509_bio(IntPtr bio, IntPtr x509);

        /// <summary>
        /// Accepts a short name, long name or dotted OID and returns NID_undef when none matches.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int OBJ_txt2nid(string txt);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PEM_read_bio_ECPrivateKey(IntPtr bio, IntPtr eckey, pem_password_cb cb, IntPtr userdata);

        /// <summary>
        /// Returns a newly allocated object owned by the caller; pass IntPtr.Zero as the second
        /// argument so one is allocated.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PEM_read_bio_PrivateKey(IntPtr bio, IntPtr pkey, pem_password_cb cb, IntPtr userdata);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PEM_read_bio_X509(IntPtr bio, IntPtr x509, pem_password_cb cb, IntPtr userdata);

        /// <summary>
        /// With IntPtr.Zero for cipher the key is written unencrypted; otherwise kstr and klen
        /// supply the passphrase directly instead of through cb.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PEM_write_bio_PrivateKey(IntPtr bio, IntPtr pkey, IntPtr cipher, string kstr, int klen, pem_password_cb cb, IntPtr userdata);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PEM_write_bio_X509(IntPtr bio, IntPtr x509);

        /// <summary>
        /// Adds a copy of ex, so the caller still frees ex; loc -1 appends the extension.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int X509_add_ext(IntPtr x509, IntPtr ex, int loc);

        /// <summary>
        /// Returns nonzero when the certificate qualifies as a CA, with the value showing the kind,
        /// and 0 otherwise.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int X509_check_ca(IntPtr x509);

        /// <summary>
        /// md must hold at least EVP_MAX_MD_SIZE bytes; len receives the digest length.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int X509_digest(IntPtr x509, IntPtr type, [Out] byte[] md, ref int len);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void X509_EXTENSION_free(IntPtr ex);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void X509_free(IntPtr x509);

        /// <summary>
        /// These name and serial getters return pointers inside the certificate that must not be
        /// freed separately.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509_get_issuer_name(IntPtr x509);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509_get_serialNumber(IntPtr x509);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509_get_subject_name(IntPtr x509);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509_get0_notAfter(IntPtr x509);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509_get0_notBefore(IntPtr x509);

        /// <summary>
        /// The getm forms return mutable time fields for X509_time_adj_ex, while the get0 forms are
        /// read-only.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509_getm_notAfter(IntPtr x509);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509_getm_notBefore(IntPtr x509);

        /// <summary>
        /// len -1 takes the length from a terminating zero; loc -1 appends; set 0 starts a new RDN
        /// for the entry.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int X509_NAME_add_entry_by_txt(IntPtr name, string field, X509NameEntryType type, byte[] bytes, int len, int loc, int set);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509_NAME_ENTRY_get_data(IntPtr entry);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509_NAME_get_entry(IntPtr name, int loc);

        /// <summary>
        /// lastpos -1 starts from the first entry; a negative result means no match. A match feeds
        /// X509_NAME_get_entry and then X509_NAME_ENTRY_get_data to reach the ASN1 string.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int X509_NAME_get_index_by_NID(IntPtr name, int nid, int lastpos);

        /// <summary>
        /// With IntPtr.Zero for buf OpenSSL allocates the string, which must be released with
        /// OPENSSL_free.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509_NAME_oneline(IntPtr x509name, IntPtr buf, int size);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509_new();

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int X509_set_issuer_name(IntPtr x509, IntPtr name);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int X509_set_pubkey(IntPtr x509, IntPtr pkey);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int X509_set_version(IntPtr x509, X509Version version);

        /// <summary>
        /// Returns the signature size, which is positive on success, so it passes ExpectSuccess.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int X509_sign(IntPtr x509, IntPtr pkey, IntPtr md);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int X509_STORE_add_cert(IntPtr store, IntPtr x509);

        /// <summary>
        /// With IntPtr.Zero for in_tm the base is the current time, so offsets of 365 days and 0
        /// seconds give a time one year from now, written into asn1_time.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509_time_adj_ex(IntPtr asn1_time, int offset_day, int offset_sec, IntPtr in_tm);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int X509_up_ref(IntPtr x509);

        /// <summary>
        /// ctx must first be filled by X509V3_set_ctx; the returned extension belongs to the caller
        /// and is released with X509_EXTENSION_free.
        /// </summary>
        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr X509V3_EXT_conf_nid(IntPtr conf, ref X509V3_CTX ctx, X509V3ExtensionNid nid, string value);

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void X509V3_set_ctx(ref X509V3_CTX ctx, IntPtr issuer, IntPtr subject, IntPtr req, IntPtr crl, int flags);

        /*  SSL Imports  */

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SSL_CONF_cmd(IntPtr cctx, string cmd, string value);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SSL_CONF_CTX_free(IntPtr cctx);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SSL_CONF_CTX_new();

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SSL_CONF_CTX_set_flags(IntPtr cctx, SslConfCtxFlags flags);

        /// <summary>
        /// Binds the configuration context to an SSL_CTX so that later SSL_CONF_cmd calls change
        /// that SSL_CTX.
        /// </summary>
        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SSL_CONF_CTX_set_ssl_ctx(IntPtr cctx, IntPtr ctx);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SSL_CTX_free(IntPtr ctx);

        /// <summary>
        /// The store belongs to the SSL_CTX; certificates added here become trust anchors for its
        /// connections.
        /// </summary>
        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SSL_CTX_get_cert_store(IntPtr ctx);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SSL_CTX_new(IntPtr sslMethod);

        /// <summary>
        /// Takes a colon-separated list and configures TLS 1.3 suites only.
        /// </summary>
        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SSL_CTX_set_ciphersuites(IntPtr ctx, string str);

        /// <summary>
        /// The line pointer refers to one null-terminated key log line and is valid only during the
        /// callback.
        /// </summary>
        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SSL_CTX_set_keylog_callback(IntPtr ctx, SSL_CTX_keylog_cb_func cb);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SSL_CTX_set_options(IntPtr ctx, SslCtxOptions options);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SSL_CTX_set_tlsext_micro_fragment(IntPtr ctx, SslCtxTlsExtMicroFragmentMode mode);

        /// <summary>
        /// Returns 1 once the handshake completes; with memory BIOs the caller keeps moving bytes
        /// between the BIOs and the transport and calling again until it does.
        /// </summary>
        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SSL_do_handshake(IntPtr ssl);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SSL_free(IntPtr ssl);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SSL_get_error(IntPtr ssl, int ret_code);

        /// <summary>
        /// Adds a reference to the returned certificate, so the caller must release it with
        /// X509_free; returns IntPtr.Zero if the peer sent none.
        /// </summary>
        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SSL_get_peer_certificate(IntPtr ssl);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SSL_new(IntPtr ctx);

        /// <summary>
        /// Returns the byte count read when positive; otherwise SSL_get_error explains the result.
        /// </summary>
        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SSL_read(IntPtr ssl, IntPtr buf, int len);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SSL_set_connect_state(IntPtr ssl);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SSL_set_verify(IntPtr ssl, SslVerifyMode mode, SSL_verify_cb cb);

        /// <summary>
        /// The set0 calls hand BIO ownership to the SSL, so SSL_free releases them and callers must
        /// not free them again.
        /// </summary>
        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SSL_set0_rbio(IntPtr ssl, IntPtr rbio);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SSL_set0_wbio(IntPtr ssl, IntPtr wbio);

        /// <summary>
        /// Returns 0 when our close_notify is sent but the peer's is not yet received, and 1 once
        /// the shutdown is complete.
        /// </summary>
        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SSL_shutdown(IntPtr ssl);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SSL_write(IntPtr ssl, IntPtr buf, int len);

        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TLS_client_method();

        /*  Private Imports  */

        [DllImport(CRYPTODLLNAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BIO_ctrl(IntPtr bio, int cmd, int larg, IntPtr parg);

        /// <summary>
        /// Macros such as SSL_CTX_set_min_proto_version are defined in C headers as calls to this
        /// function, so the wrappers below pass the matching command codes.
        /// </summary>
        [DllImport(SSLDLLNAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int SSL_CTX_ctrl(IntPtr ctx, int cmd, int larg, IntPtr parg);

        /*  Throw-on-Error Wrappers  */

        public static int ExpectIOSuccess(IntPtr ssl, int ret)
        {
            // Only negative results are inspected; WANT_READ and WANT_WRITE return ret unchanged,
            // so an SSL_read returning -1 with WANT_READ yields -1 for the caller to retry after
            // moving data, while any other error type throws.
            if (ret < 0)
            {
                // Must run before any other OpenSSL call on this thread, since the answer depends
                // on the thread's error queue.
                int errorType = SSL_get_error(ssl, ret);

                switch (errorType)
                {
                    case SSL_ERROR_WANT_READ:
                    case SSL_ERROR_WANT_WRITE:
                        break;
                    default:
                        throw new OpenSslException();
                }
            }

            return ret;
        }

        public static IntPtr ExpectNonNull(IntPtr p)
        {
            // For constructors and getters that report failure by returning a null pointer.
            if (p == IntPtr.Zero)
            {
                throw new OpenSslException();
            }

            return p;
        }

        public static int ExpectSuccess(int ret)
        {
            // Treats zero and negative results as failures, while positive counts, such as
            // signature sizes, pass through unchanged.
            if (ret <= 0)
            {
                throw new OpenSslException();
            }

            return ret;
        }

        /*  Other Wrappers  */

        public static int BIO_set_close(IntPtr bio, BioCloseMode mode)
        {
            // Always reports 1, as this BIO_ctrl declaration discards the native result.
            BIO_ctrl(bio, 9 /*BIO_CTRL_SET_CLOSE*/, (int)mode, IntPtr.Zero);
            return 1;
        }

        public static int EVP_PKEY_assign_EC_KEY(IntPtr pkey, IntPtr eckey)
        {
            return EVP_PKEY_assign(pkey, PKeyKeyType.EVP_PKEY_EC, eckey);
        }

        public static void OPENSSL_free(IntPtr addr)
        {
            // Mirrors the C macro, which supplies source-location arguments; here fixed values are
            // passed for them.
            CRYPTO_free(addr, "", 0);
        }

        public static void X509V3_set_ctx_nodb(ref X509V3_CTX ctx)
        {
            // Mirrors the C macro by clearing only the db field.
            ctx.db = IntPtr.Zero;
        }

        public static int SSL_CTX_clear_mode(IntPtr ctx, SslCtxMode mode)
        {
            // Returns the new mode bitmask; clearing AUTO_RETRY passes 4 as larg.
            return SSL_CTX_ctrl(ctx, 78 /*SSL_CTRL_CLEAR_MODE*/, (int)mode, IntPtr.Zero);
        }

        public static int SSL_CTX_set_max_proto_version(IntPtr ctx, SslCtxProtoVersion version)
        {
            // Returns 1 on success and 0 on failure, for example passing 0x0304 to allow nothing
            // above TLS 1.3.
            return SSL_CTX_ctrl(ctx, 124 /*SSL_CTRL_SET_MAX_PROTO_VERSION*/, (int)version, IntPtr.Zero);
        }

        public static int SSL_CTX_set_min_proto_version(IntPtr ctx, SslCtxProtoVersion version)
        {
            return SSL_CTX_ctrl(ctx, 123 /*SSL_CTRL_SET_MIN_PROTO_VERSION*/, (int)version, IntPtr.Zero);
        }

        public static void SSL_CTX_set_read_ahead(IntPtr ctx, bool yes)
        {
            // Lets OpenSSL read as many bytes as the BIO has into its own buffer; the result is
            // discarded.
            SSL_CTX_ctrl(ctx, 41 /*SSL_CTRL_SET_READ_AHEAD*/, yes ? 1 : 0, IntPtr.Zero);
        }

        public static int SSL_CTX_set_session_cache_mode(IntPtr ctx, SslCtxSessionCacheMode mode)
        {
            // Returns the previous cache mode; CLIENT with both NO_INTERNAL flags goes out as
            // 0x0301.
            return SSL_CTX_ctrl(ctx, 44 /*SSL_CTRL_SET_SESS_CACHE_MODE*/, (int)mode, IntPtr.Zero);
        }
    }
}
