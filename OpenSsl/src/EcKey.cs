/*
 * Wraps an OpenSSL EC_KEY handle held in Native. Keys come either from generating a new one on a
 * named curve or from parsing a PEM private key out of a memory BIO. ToBytes exports the private
 * key as raw bytes. Each instance owns one reference to the native key, and Dispose releases that
 * reference and then clears the handle.
 */
using System;

namespace OpenSsl
{
    public class EcKey : IDisposable
    {
        /// <summary>
        /// Takes over the caller's reference to an existing EC_KEY, passing the pointer through
        /// ExpectNonNull before storing it.
        /// </summary>
        public EcKey(IntPtr native)
        {
            Native = global::OpenSsl.Native.ExpectNonNull(native);
        }

        public IntPtr Native { get; private set; }

        /// <summary>
        /// Only PRIME256V1 maps to an OpenSSL curve identifier; any other enum value throws before
        /// native memory is allocated.
        /// </summary>
        public static EcKey Generate(Curve curve)
        {
            Native.EcKeyCurveNid curveNid;
            switch (curve)
            {
                case Curve.PRIME256V1:
                    curveNid = global::OpenSsl.Native.EcKeyCurveNid.X9_62_prime256v1;
                    break;
                default:
                    throw new OpenSslException();
            }

            IntPtr key = global::OpenSsl.Native.ExpectNonNull(global::OpenSsl.Native.EC_KEY_new_by_curve_name(curveNid));
            // Marks the key to be encoded by its named curve identifier rather than by explicit
            // curve parameters, so serialized forms name the curve.
            global::OpenSsl.Native.EC_KEY_set_asn1_flag(key, global::OpenSsl.Native.EcKeyAsn1Flag.OPENSSL_EC_NAMED_CURVE);
            // EC_KEY_generate_key returns 1 on success; any other value means no key pair was
            // produced.
            if (global::OpenSsl.Native.EC_KEY_generate_key(key) != 1)
            {
                throw new OpenSslException();
            }
            return new EcKey(key);
        }

        public void Dispose()
        {
            global::OpenSsl.Native.EC_KEY_free(Native);
            // Clearing the handle means a second Dispose passes a null pointer, which EC_KEY_free
            // ignores.
            Native = IntPtr.Zero;
        }

        public byte[] ToBytes()
        {
            IntPtr bufP = IntPtr.Zero;
            try
            {
                // OpenSSL allocates the output buffer and stores its address in bufP; the return
                // value is its length, and zero signals failure.
                int size = global::OpenSsl.Native.EC_KEY_priv2buf(Native, ref bufP);
                if (size == 0)
                {
                    throw new OpenSslException();
                }
                byte[] buf = new byte[size];
                System.Runtime.InteropServices.Marshal.Copy(bufP, buf, 0, size);
                return buf;
            }
            finally
            {
                // Runs on both success and failure; if nothing was allocated, bufP is still zero
                // and OPENSSL_free does nothing.
                global::OpenSsl.Native.OPENSSL_free(bufP);
            }
        }

        public static EcKey FromPEMString(string pem, string password)
        {
            IntPtr bp = IntPtr.Zero;
            try
            {
                bp = global::OpenSsl.Native.ExpectNonNull(global::OpenSsl.Native.BIO_new(global::OpenSsl.Native.BIO_s_mem()));
                byte[] buffer = System.Text.Encoding.ASCII.GetBytes(pem);
                global::OpenSsl.Native.BIO_write(bp, buffer, buffer.Length);
                return new EcKey(global::OpenSsl.Native.ExpectNonNull(global::OpenSsl.Native.PEM_read_bio_ECPrivateKey(bp, IntPtr.Zero, delegate (IntPtr buf, int size, int rwflag, IntPtr userdata)
                {
                    // Password callback that OpenSSL invokes for encrypted PEM. It copies the
                    // ASCII password into buf, truncated to size, and returns the count written.
                    // For example, a 10-byte password with size 8 copies and returns 8.
                    byte[] passwordBytes = System.Text.Encoding.ASCII.GetBytes(password);
                    int toCopy = passwordBytes.Length;
                    if (toCopy > size)
                    {
                        toCopy = size;
                    }
                    System.Runtime.InteropServices.Marshal.Copy(passwordBytes, 0, buf, toCopy);
                    return toCopy;
                }, IntPtr.Zero)));
            }
            finally
            {
                // Freed whether parsing succeeded or threw; the returned key does not rely on the
                // BIO.
                global::OpenSsl.Native.BIO_free(bp);
            }
        }

        public enum Curve
        {
            PRIME256V1
        }
    }
}
