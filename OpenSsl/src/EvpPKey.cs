/*
 * Wraps an OpenSSL EVP_PKEY, the generic key container used for PEM input and output. A new empty
 * container is filled from an EcKey through AssignKey, or one is parsed from PEM text or a file.
 * Export writes the private key, encrypted with AES-256-CBC under a password, into a memory BIO
 * and reads the pending bytes back as ASCII text. Dispose frees the native container and zeroes
 * Native.
 */
using System;
using System.IO;

namespace OpenSsl
{
    public class EvpPKey : IDisposable
    {
        public EvpPKey() : this(global::OpenSsl.Native.ExpectNonNull(global::OpenSsl.Native.EVP_PKEY_new()))
        {
        }

        /// <summary>
        /// Stores the handle as given; both callers have already passed it through ExpectNonNull.
        /// </summary>
        private EvpPKey(IntPtr native)
        {
            Native = native;
        }

        public IntPtr Native { get; private set; }

        public void AssignKey(EcKey ecKey)
        {
            // EVP_PKEY_assign_EC_KEY takes over a reference without adding one, so EC_KEY_up_ref
            // below adds a reference for the container. The EcKey and this EvpPKey then each
            // release their own reference on Dispose, in either order.
            if (global::OpenSsl.Native.EVP_PKEY_assign_EC_KEY(Native, ecKey.Native) != 1)
            {
                throw new OpenSslException();
            }
            if(global::OpenSsl.Native.EC_KEY_up_ref(ecKey.Native) != 1)
            {
                throw new OpenSslException();
            }
        }

        public void Dispose()
        {
            global::OpenSsl.Native.EVP_PKEY_free(Native);
            Native = IntPtr.Zero;
        }

        public string PrivateKeyToPEMString(string password)
        {
            IntPtr bp = IntPtr.Zero;
            try
            {
                bp = global::OpenSsl.Native.ExpectNonNull(global::OpenSsl.Native.BIO_new(global::OpenSsl.Native.BIO_s_mem()));
                // The password serves as the passphrase for AES-256-CBC encryption; because a
                // passphrase is supplied, the null callback is never used for prompting.
                if (global::OpenSsl.Native.PEM_write_bio_PrivateKey(bp, Native, global::OpenSsl.Native.EVP_aes_256_cbc(), password, password.Length, null, IntPtr.Zero) != 1)
                {
                    throw new OpenSslException();
                }
                // The memory BIO holds exactly the PEM just written, so the pending count is the
                // full length to read back.
                int size = (int)global::OpenSsl.Native.BIO_ctrl_pending(bp);
                byte[] buffer = new byte[size];
                // A short read would truncate the PEM text, so it is treated as a failure.
                if (global::OpenSsl.Native.BIO_read(bp, buffer, size) < size)
                {
                    throw new OpenSslException();
                }
                // PEM output is ASCII, so this decoding returns the text unchanged.
                return System.Text.Encoding.ASCII.GetString(buffer);
            }
            finally
            {
                global::OpenSsl.Native.BIO_free(bp);
            }
        }

        public void PrivateKeyToFile(string filename, string password)
        {
            // The file is created or truncated before the PEM is produced, so a failed export
            // leaves it empty.
            using (StreamWriter outputFile = new StreamWriter(filename))
            {
                outputFile.Write(PrivateKeyToPEMString(password));
            }
        }

        public static EvpPKey FromPEMString(string pem, string password)
        {
            IntPtr bp = IntPtr.Zero;
            try
            {
                bp = global::OpenSsl.Native.ExpectNonNull(global::OpenSsl.Native.BIO_new(global::OpenSsl.Native.BIO_s_mem()));
                byte[] buffer = System.Text.Encoding.ASCII.GetBytes(pem);
                global::OpenSsl.Native.BIO_write(bp, buffer, buffer.Length);
                // Accepts any private key type into the generic container; the callback supplies
                // the ASCII password, truncated to the buffer size OpenSSL offers, and returns the
                // byte count copied.
                return new EvpPKey(global::OpenSsl.Native.ExpectNonNull(global::OpenSsl.Native.PEM_read_bio_PrivateKey(bp, IntPtr.Zero, delegate(IntPtr buf, int size, int rwflag, IntPtr userdata)
                {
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
                // Freed on success or failure; BIO_free ignores the zero handle left when BIO
                // creation fails.
                global::OpenSsl.Native.BIO_free(bp);
            }
        }

        /// <summary>
        /// Reads the whole file as text and then parses it exactly as FromPEMString does.
        /// </summary>
        public static EvpPKey FromFile(string filename, string password)
        {
            return FromPEMString(File.ReadAllText(filename), password);
        }
    }
}
