using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace SecureBoardSettings
{
    /// <summary>
    /// A regedit .reg file (REGEDIT4 or version 5; UTF-16, UTF-8 or ANSI) read into its keys and
    /// values. Keys are found with '\' or '/' between their parts, in any case.
    /// </summary>
    internal class RegistryFile
    {
        #region Fields

        /// <summary>
        /// Keys compare case-insensitively and are stored with backslashes, so "A/B" and "a\b"
        /// match.
        /// </summary>
        private readonly Dictionary<string, RegistrySettings> _keys = new Dictionary<string, RegistrySettings>(StringComparer.OrdinalIgnoreCase);

        #endregion Fields

        #region Constructors

        private RegistryFile(string path)
        {
            Path = path;
        }

        #endregion Constructors

        #region Properties

        public string Path { get; }

        public bool HasData => _keys.Values.Any(k => k.HasValues);

        #endregion Properties

        #region Methods

        /// <summary>
        /// Throws FileNotFoundException for a missing file and InvalidDataException (or a parse
        /// exception) for content that is no .reg file.
        /// </summary>
        public static RegistryFile Load(string path)
        {
            var file = new RegistryFile(path);
            // BOMs select UTF-8 or UTF-16; files without one are read in the system ANSI code
            // page.
            string[] lines = File.ReadAllLines(path, Encoding.Default);
            string header = lines.FirstOrDefault()?.Trim();
            if (header != RegistryExport.Header && header != "REGEDIT4")
                throw new InvalidDataException("No registry file");

            RegistrySettings key = null;
            RegistrySetting.Factory factory = null;
            foreach (string text in lines.Skip(1))
            {
                string line = text.Trim();
                // A non-null factory means this line continues hex data from the line before.
                if (factory == null)
                {
                    if (line.Length == 0 || line[0] == ';') continue;
                    if (line[0] == '[')
                    {
                        // A key header that appears again adds to the same settings rather than
                        // replacing them.
                        string name = Normalize(line.TrimStart('[').TrimEnd(']'));
                        if (!file._keys.TryGetValue(name, out key))
                            file._keys[name] = key = new RegistrySettings(name);
                        continue;
                    }
                    if (key == null) throw new InvalidDataException("Registry value outside a key");

                    // For the default value "@", the '=' is expected at index 1.
                    int end = 1;
                    string valueName = line[0] == '@' ? string.Empty : ReadString(line, out end);
                    string data = line[end] == '=' ? line.Substring(end + 1) : throw new InvalidDataException("Invalid registry value");
                    if (data.StartsWith("\""))
                        key.Add(new RegistrySetting(valueName, ReadString(data, out _)));
                    else if (data.StartsWith("dword:"))
                        key.Add(new RegistrySetting(valueName, uint.Parse(data.Substring(6), NumberStyles.HexNumber)));
                    else if (data.StartsWith("hex"))
                    {
                        int colon = data.IndexOf(':');
                        // "hex:" has its colon at 3 and is binary; "hex(b):" has it at 6, so
                        // Substring(4, 1) is "b", kind 11, QWord.
                        var kind = colon == 3 ? RegistryValueKind.Binary : (RegistryValueKind)int.Parse(data.Substring(4, colon - 5), NumberStyles.HexNumber);
                        factory = RegistrySetting.Factory.Create(valueName, kind, string.Empty);
                        // The text after the colon is handled in this same pass as the first data
                        // chunk.
                        line = data.Substring(colon + 1);
                    }
                    else if (data != "-") throw new InvalidDataException("Invalid registry value");
                }

                if (factory != null)
                {
                    // A trailing backslash continues the hex data on the next line.
                    bool final = !line.EndsWith(@"\");
                    factory.AddDataChunk(line.TrimEnd('\\'), final);
                    if (!final) continue;
                    // A null Setting means the collected chunks did not form a valid value.
                    key.Add(factory.Setting ?? throw new InvalidDataException("Invalid registry binary data"));
                    factory = null;
                }
            }
            return file;
        }

        public RegistrySettings GetSettings(string fullKey) =>
            _keys.TryGetValue(Normalize(fullKey), out var settings) ? settings : null;

        public void Save()
        {
            // Save rewrites the whole file from the loaded keys.
            using (var export = new RegistryExport(Path, false))
            {
                export.Init();
                foreach (var key in _keys.Values)
                {
                    export.SetKey(key.Key);
                    foreach (var setting in key)
                        setting.Value.Write(export);
                }
                export.Close();
            }
        }

        private static string Normalize(string key) => key.Replace('/', '\\');

        /// <summary>
        /// Reads the quoted text at the start of line, undoing the \\ and \" escapes; end is the
        /// index after the closing quote.
        /// </summary>
        private static string ReadString(string line, out int end)
        {
            if (line[0] != '"') throw new InvalidDataException("Invalid registry string");
            var text = new StringBuilder();
            for (int i = 1; i < line.Length; i++)
            {
                if (line[i] == '"')
                {
                    end = i + 1;
                    return text.ToString();
                }
                // A backslash takes the next character literally; a backslash at the very end is
                // kept as is.
                text.Append(line[i] == '\\' && i + 1 < line.Length ? line[++i] : line[i]);
            }
            throw new InvalidDataException("Invalid registry string");
        }

        #endregion Methods
    }
}
