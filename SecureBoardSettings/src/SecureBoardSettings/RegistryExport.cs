using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace SecureBoardSettings
{
    /// <summary>
    /// Writes a regedit .reg file (version 5, UTF-16): a header, [key] lines and their values.
    /// </summary>
    internal class RegistryExport : IDisposable
    {
        #region Fields

        public const string Header = "Windows Registry Editor Version 5.00";

        private readonly StreamWriter _writer;

        #endregion Fields

        #region Constructors

        public RegistryExport(string path, bool append)
        {
            _writer = new StreamWriter(path, append, Encoding.Unicode) { NewLine = "\r\n" };
        }

        #endregion Constructors

        #region Methods

        public void Init() => _writer.WriteLine(Header);

        /// <summary>
        /// A key given with '/' (Path.Combine under Mono) is written with '\' as regedit does.
        /// </summary>
        public void SetKey(string fullKey)
        {
            _writer.WriteLine();
            _writer.WriteLine($"[{fullKey.Replace('/', '\\')}]");
        }

        public void WriteSetting(string name, string value) => _writer.WriteLine($"{Quote(name)}={Quote(value)}");

        public void WriteSetting(string name, int value) => WriteSetting(name, unchecked((uint)value));

        public void WriteSetting(string name, uint value) => _writer.WriteLine($"{Quote(name)}=dword:{value:x8}");

        /// <summary>
        /// Binary is written as hex:, every other kind as hex(n):, with lines ended by '\' and
        /// continued with two spaces once they reach regedit's width.
        /// </summary>
        public void WriteSetting(string name, byte[] data, RegistryValueKind kind)
        {
            var line = new StringBuilder(Quote(name) + (kind == RegistryValueKind.Binary ? "=hex:" : $"=hex({(int)kind:x}):"));
            for (int i = 0; i < data.Length; i++)
            {
                string token = data[i].ToString("x2") + (i < data.Length - 1 ? "," : string.Empty);
                if (line.Length + token.Length > 77)
                {
                    _writer.WriteLine(line.Append('\\'));
                    line.Clear().Append("  ");
                }
                line.Append(token);
            }
            _writer.WriteLine(line);
        }

        public void Close() => _writer.Close();

        public void Dispose() => _writer.Dispose();

        private static string Quote(string text) => $"\"{text.Replace(@"\", @"\\").Replace("\"", "\\\"")}\"";

        #endregion Methods
    }
}
