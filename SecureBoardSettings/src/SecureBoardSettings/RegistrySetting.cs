/*
 * Holds one named registry value in two forms, a typed object and the raw bytes the registry
 * stores, and converts between them on demand. The Value getter decodes the bytes the first time
 * it is read, and ToBinary encodes and caches bytes when a file export needs them. Every SetValue
 * overload, Read and Reset replace the typed value and kind and drop any held bytes, so a stale
 * byte form is never exported. The nested Factory builds a bytes-only setting from comma-separated
 * hex text that may arrive in chunks. Values are loaded from and stored into a RegistryKey, or
 * written to a RegistryExport file as text, numbers or bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace SecureBoardSettings
{
    /// <summary>
    /// Type records the registry kind, and each typed GetValue overload returns false when the kind
    /// does not match rather than converting across kinds.
    /// </summary>
    internal class RegistrySetting
    {
        #region Properties

        /// <summary>
        /// Collects the hex text of a bytes-only value, possibly split over several calls, and only
        /// hands the setting out once that text has been parsed.
        /// </summary>
        public class Factory
        {
            #region Fields

            private readonly RegistrySetting _setting;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// ValueData starts with the text passed to Create, so the first chunk comes through
            /// Create and later ones through AddDataChunk.
            /// </summary>
            private Factory(string name, RegistryValueKind type, string data)
            {
                _setting = new RegistrySetting(name, type);

                ValueData = data;
            }

            #endregion Constructors

            #region Properties

            /// <summary>
            /// Null until finalized, so a caller cannot take a setting whose bytes are still
            /// missing.
            /// </summary>
            public RegistrySetting Setting =>
                Finalized ? _setting : null;

            private string ValueData { get; set; }

            /// <summary>
            /// The inner setting gets no typed value here, so this turns true only when
            /// SetBinaryValue has stored parsed bytes.
            /// </summary>
            public bool Finalized => _setting.HasValue;

            #endregion Properties

            #region Methods

            /// <summary>
            /// Appends a chunk and, when final is true, parses the whole accumulated text. Returns
            /// false once finalized, and on a parse failure, which leaves the setting unfinalized.
            /// </summary>
            public bool AddDataChunk(string data, bool final = false)
            {
                if (Finalized) return false;

                // Chunks are joined with no separator, so "0a,0" followed by "b" gives "0a,0b".
                ValueData += data;

                if (final)
                {
                    try
                    {
                        // Parsing waits for the final chunk. On failure the text stays accumulated
                        // and the setting unfinalized, so a later call can append more and try
                        // again.
                        _setting.SetBinaryValue(ParseBinaryData(ValueData));
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                return true;
            }

            #endregion Methods

            #region Static Methods

            public static Factory Create(string name, RegistryValueKind type, string data)
            {
                return new Factory(name, type, data);
            }

            /// <summary>
            /// Parses at once and returns a finalized setting; bad text throws InvalidDataException
            /// instead of returning false.
            /// </summary>
            public static RegistrySetting GetSetting(string name, RegistryValueKind type, string data)
            {
                return new RegistrySetting(name, type, ParseBinaryData(data));
            }

            /// <summary>
            /// Each comma-separated field is read as one hex byte, so "0a,ff" gives {0x0A, 0xFF}.
            /// HexNumber allows surrounding spaces but no "0x" prefix. An empty text or a trailing
            /// comma leaves an empty field, which fails, as does a field above ff.
            /// </summary>
            private static byte[] ParseBinaryData(string value)
            {
                var values = value.Split(new[] { ',' });
                var data = new byte[values.Length];
                try
                {
                    for (int i = 0; i < values.Length; i++)
                        data[i] = byte.Parse(values[i], System.Globalization.NumberStyles.HexNumber);
                }
                catch (Exception e)
                {
                    // Format and overflow errors alike surface as one exception type, with the
                    // original kept as the inner exception.
                    throw new InvalidDataException("Invalid registry binary data", e);
                }
                return data;
            }

            #endregion Static Methods
        }

        /// <summary>
        /// Raw registry bytes, set by the Factory, by the private constructor, or cached by
        /// ToBinary.
        /// </summary>
        private byte[] _valueBinary;
        /// <summary>
        /// Typed form: string, string[], int, uint, long, ulong or byte[], matching Type.
        /// </summary>
        private object _value;
        private bool _binaryExport;

        public string Name { get; }

        /// <summary>
        /// Decodes the bytes when no typed value is held and keeps the result. Decoding uses the
        /// unsigned default, so a DWord or QWord that came from bytes reads back as uint or ulong.
        /// </summary>
        private object Value
        {
            get
            {
                FromBinary();
                return _value;
            }
            set => _value = value;
        }

        /// <summary>
        /// These go through Value, so they see the decoded form when only bytes are held.
        /// </summary>
        private bool IsInteger => IsIntegerValue(Value);
        private bool IsLongInteger => IsLongIntegerValue(Value);
        private bool IsSignedInteger => IsSignedIntegerValue(Value);
        private bool IsUnsignedInteger => IsUnsignedIntegerValue(Value);

        /// <summary>
        /// Checks the fields directly rather than Value, so asking whether a value exists never
        /// triggers decoding.
        /// </summary>
        public bool HasValue => _value != null || _valueBinary != null;
        public RegistryValueKind Type { get; private set; }

        /// <summary>
        /// Only String, ExpandString and DWord may switch between text and byte export; for any
        /// other kind the assignment is ignored and the flag keeps what a constructor, SetValue or
        /// Read gave it.
        /// </summary>
        public bool BinaryExport
        {
            get => _binaryExport;
            set
            {
                switch (Type)
                {
                    case RegistryValueKind.String:
                    case RegistryValueKind.ExpandString:
                    case RegistryValueKind.DWord:
                        _binaryExport = value;
                        break;
                }
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// An empty placeholder of kind None, to be filled later by Read or SetValue.
        /// </summary>
        public RegistrySetting(string name)
        {
            Name = name;
            Type = RegistryValueKind.None;
        }

        public RegistrySetting(string name, string value, bool expand = false, bool binary = false)
        {
            Name = name;
            Value = value;
            Type = expand ? RegistryValueKind.ExpandString : RegistryValueKind.String;
            _binaryExport = binary;
        }

        /// <summary>
        /// MultiString, QWord and Binary settings are always created with byte export on.
        /// </summary>
        public RegistrySetting(string name, IEnumerable<string> value)
        {
            Name = name;
            Value = value.ToArray();
            Type = RegistryValueKind.MultiString;
            _binaryExport = true;
        }

        public RegistrySetting(string name, int value, bool binary = false)
        {
            Name = name;
            Value = value;
            Type = RegistryValueKind.DWord;
            _binaryExport = binary;
        }

        public RegistrySetting(string name, uint value, bool binary = false)
        {
            Name = name;
            Value = value;
            Type = RegistryValueKind.DWord;
            _binaryExport = binary;
        }

        public RegistrySetting(string name, long value)
        {
            Name = name;
            Value = value;
            Type = RegistryValueKind.QWord;
            _binaryExport = true;
        }

        public RegistrySetting(string name, ulong value)
        {
            Name = name;
            Value = value;
            Type = RegistryValueKind.QWord;
            _binaryExport = true;
        }

        /// <summary>
        /// ToArray takes a snapshot, so later changes to the caller's sequence do not reach the
        /// setting.
        /// </summary>
        public RegistrySetting(string name, IEnumerable<byte> value)
        {
            Name = name;
            Value = value.ToArray();
            Type = RegistryValueKind.Binary;
            _binaryExport = true;
        }

        /// <summary>
        /// Holds bytes only; the typed value stays null until the Value getter decodes it.
        /// </summary>
        private RegistrySetting(string name, RegistryValueKind type, byte[] value = null)
        {
            Name = name;
            Type = type;
            _binaryExport = true;
            _valueBinary = value;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Works for any kind through the typed value's ToString; null when no value is held.
        /// </summary>
        public string GetValue() => Value?.ToString();

        /// <summary>
        /// Dropping the bytes matters because ToBinary reuses cached bytes and would otherwise
        /// export the old value.
        /// </summary>
        public void SetValue(string value, bool expand = false, bool binary = false)
        {
            Value = value;
            Type = expand ? RegistryValueKind.ExpandString : RegistryValueKind.String;
            _binaryExport = binary;
            _valueBinary = null;
        }

        /// <summary>
        /// Returns HasValue, so a missing value gives false even when the kind is a string kind.
        /// </summary>
        public bool GetValue(out string value)
        {
            switch (Type)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    value = Value?.ToString();
                    return HasValue;

                default:
                    value = null;
                    return false;
            }
        }

        public void SetValue(IEnumerable<string> value)
        {
            Value = value.ToArray();
            Type = RegistryValueKind.MultiString;
            _binaryExport = true;
            _valueBinary = null;
        }

        public bool GetValue(out IEnumerable<string> value)
        {
            if (Type == RegistryValueKind.MultiString)
            {
                value = Value as IEnumerable<string>;
                return value != null;
            }

            value = null;
            return false;
        }

        public void SetValue(int value, bool binary = false)
        {
            Value = value;
            Type = RegistryValueKind.DWord;
            _binaryExport = binary;
            _valueBinary = null;
        }

        /// <summary>
        /// A DWord decoded from bytes is a uint, so its bits are reinterpreted: 0xFFFFFFFF comes
        /// back as -1.
        /// </summary>
        public bool GetValue(out int value)
        {
            if (Type == RegistryValueKind.DWord && IsInteger)
            {
                if (IsSignedInteger)
                    value = (int)Value;
                else
                    value = BitConverter.ToInt32(BitConverter.GetBytes((uint)Value), 0);

                return true;
            }

            value = 0;
            return false;
        }

        public void SetValue(uint value, bool binary = false)
        {
            Value = value;
            Type = RegistryValueKind.DWord;
            _binaryExport = binary;
            _valueBinary = null;
        }

        /// <summary>
        /// The reverse of the int overload: a stored int of -1 comes back as 4294967295.
        /// </summary>
        public bool GetValue(out uint value)
        {
            if (Type == RegistryValueKind.DWord && IsInteger)
            {
                if (IsSignedInteger)
                    value = BitConverter.ToUInt32(BitConverter.GetBytes((int)Value), 0);
                else
                    value = (uint)Value;

                return true;
            }

            value = 0u;
            return false;
        }

        public void SetValue(long value)
        {
            Value = value;
            Type = RegistryValueKind.QWord;
            _binaryExport = true;
            _valueBinary = null;
        }

        /// <summary>
        /// Same bit reinterpretation as the int overload, at 64 bits: a ulong of 0xFFFFFFFFFFFFFFFF
        /// reads as -1.
        /// </summary>
        public bool GetValue(out long value)
        {
            if (Type == RegistryValueKind.QWord && IsLongInteger)
            {
                if (IsSignedInteger)
                    value = (long)Value;
                else
                    value = BitConverter.ToInt64(BitConverter.GetBytes((ulong)Value), 0);

                return true;
            }

            value = 0L;
            return false;
        }

        public void SetValue(ulong value)
        {
            Value = value;
            Type = RegistryValueKind.QWord;
            _binaryExport = true;
            _valueBinary = null;
        }

        public bool GetValue(out ulong value)
        {
            if (Type == RegistryValueKind.QWord && IsLongInteger)
            {
                if (IsSignedInteger)
                    value = BitConverter.ToUInt64(BitConverter.GetBytes((long)Value), 0);
                else
                    value = (ulong)Value;

                return true;
            }

            value = 0u;
            return false;
        }

        public void SetValue(IEnumerable<byte> value)
        {
            Value = value.ToArray();
            Type = RegistryValueKind.Binary;
            _binaryExport = true;
            _valueBinary = null;
        }

        /// <summary>
        /// Unlike the string-list overload, this returns true whenever the kind is Binary.
        /// </summary>
        public bool GetValue(out IEnumerable<byte> value)
        {
            if (Type == RegistryValueKind.Binary)
            {
                value = Value as IEnumerable<byte>;
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Called by the nested Factory; leaves the typed value untouched, which is null there, so
        /// the getter decodes these bytes on first read.
        /// </summary>
        private void SetBinaryValue(byte[] value)
        {
            _valueBinary = value;
        }

        /// <summary>
        /// Returns the setting to the empty placeholder state, so HasValue becomes false and file
        /// and key writes skip it.
        /// </summary>
        public void Reset()
        {
            Value = null;
            Type = RegistryValueKind.None;
            _binaryExport = false;
            _valueBinary = null;
        }

        /// <summary>
        /// Environment names are kept unexpanded so an ExpandString is written back with its %VAR%
        /// references intact. The kind is only queried when a value exists, because querying a
        /// missing name would throw. A missing key (null) reads as no value. A held byte form is
        /// dropped, and the kinds that only export as binary are set to do so.
        /// </summary>
        public void Read(RegistryKey key)
        {
            _valueBinary = null;
            // The registry hands back string, string[], int, long or byte[] by kind, so values
            // read here are in signed form.
            Value = key?.GetValue(Name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            Type = HasValue ? key.GetValueKind(Name) : RegistryValueKind.None;
            // String and DWord settings keep whatever BinaryExport flag they had before the read.
            if (Type == RegistryValueKind.MultiString || Type == RegistryValueKind.QWord || Type == RegistryValueKind.Binary)
                _binaryExport = true;
        }

        /// <summary>
        /// GetValue(out int) succeeds only for DWord and GetValue(out long) only for QWord, so
        /// every other kind passes Value through unchanged with its recorded kind.
        /// </summary>
        public void Write(RegistryKey key)
        {
            if (!HasValue) return;

            // An unsigned DWord or QWord goes in as the signed value of the same bits, as the
            // registry takes no other.
            key.SetValue(Name, GetValue(out int dword) ? dword : GetValue(out long qword) ? qword : Value, Type);
        }

        /// <summary>
        /// Settings flagged for byte export are written as bytes with their kind; otherwise strings
        /// go out as text and DWords as numbers. A setting with no value writes nothing.
        /// </summary>
        public void Write(RegistryExport file)
        {
            if (!HasValue) return;

            if (BinaryExport)
            {
                // Encodes only if no bytes are cached, so bytes that came from the Factory are
                // written as they were parsed.
                ToBinary();
                file.WriteSetting(Name, _valueBinary, Type);
            }
            else if (Type == RegistryValueKind.String || Type == RegistryValueKind.ExpandString)
            {
                file.WriteSetting(Name, Value.ToString());
            }
            else if (Type == RegistryValueKind.DWord)
            {
                // The typed form decides which overload is used: a DWord read from the registry is
                // an int, one decoded from bytes is a uint.
                if (IsSignedInteger) file.WriteSetting(Name, (int)Value);
                else if (IsUnsignedInteger) file.WriteSetting(Name, (uint)Value);
            }
        }

        /// <summary>
        /// Bytes are cached after the first encoding; forceConversion re-encodes from the current
        /// typed value.
        /// </summary>
        private void ToBinary(bool forceConversion = false)
        {
            if (forceConversion || _valueBinary == null)
                _valueBinary = ToBinary(Value, Type).ToArray();
        }

        /// <summary>
        /// Encodes the typed value as the registry stores it. On a little-endian machine DWord 1
        /// becomes 01 00 00 00. A value whose type does not fit the kind yields null.
        /// </summary>
        private static byte[] ToBinary(object value, RegistryValueKind type)
        {
            if (value == null) return null;

            switch (type)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    {
                        return GetStringData(value as string).ToArray();
                    }

                // Each string is written with its own terminator and the list ends with two more
                // zero bytes, so {"a","b"} becomes 61 00 00 00 62 00 00 00 00 00, and an empty
                // array becomes four zero bytes.
                case RegistryValueKind.MultiString:
                    {
                        var strings = value as string[];

                        IEnumerable<byte> data = GetStringData(strings.Length > 0 ? strings[0] : string.Empty);
                        for (int i = 1; i < strings.Length; i++)
                        {
                            data = data.Concat(GetStringData(strings[i]));
                        }
                        return data.Concat(new byte[] { 0x0, 0x0 }).ToArray();
                    }

                case RegistryValueKind.DWord:
                    {
                        if (IsIntegerValue(value))
                        {
                            return IsSignedIntegerValue(value) ?
                                BitConverter.GetBytes((int)value) :
                                BitConverter.GetBytes((uint)value);
                        }
                        return null;
                    }

                case RegistryValueKind.QWord:
                    {
                        if (IsLongIntegerValue(value))
                        {
                            return IsSignedIntegerValue(value) ?
                                BitConverter.GetBytes((long)value) :
                                BitConverter.GetBytes((ulong)value);
                        }
                        return null;
                    }

                // The array itself is returned, not a copy.
                case RegistryValueKind.Binary:
                    return value as byte[];

                default:
                    return null;
            }
        }

        private static IEnumerable<byte> GetStringData(string value)
        {
            // UTF-16LE text followed by a two-byte zero terminator, with null treated as empty:
            // "ab" becomes 61 00 62 00 00 00.
            return Encoding.Unicode.GetBytes(value ?? string.Empty).Concat(new byte[] { 0x0, 0x0 });
        }

        /// <summary>
        /// Decodes only when no typed value is held, so a value that has been set is never
        /// overwritten from bytes.
        /// </summary>
        private void FromBinary(bool signed = false, bool forceConversion = false)
        {
            if (forceConversion || _value == null)
                _value = FromBinary(_valueBinary, Type, signed);
        }

        /// <summary>
        /// The inverse of ToBinary. With signed left false, integers come back unsigned.
        /// </summary>
        private static object FromBinary(byte[] data, RegistryValueKind type, bool signed = false)
        {
            if (data == null) return null;

            switch (type)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    {
                        // The string stops at the first terminator; any bytes after it are
                        // ignored.
                        var end = FindStringEnd(data);
                        return Encoding.Unicode.GetString(data, 0, end);
                    }
                case RegistryValueKind.MultiString:
                    {
                        var strings = new List<string>();
                        // Splits at every two-zero-byte terminator. The closing empty terminator
                        // of a list ends it, so {"a","b"} decodes as {"a","b"}.
                        int start = 0, end = FindStringEnd(data, start);
                        while (end > start || start < data.Length - 2)
                        {
                            strings.Add(Encoding.Unicode.GetString(data, start, end - start));
                            start = end + 2;
                            end = FindStringEnd(data, start);
                        }
                        return strings.ToArray();
                    }
                case RegistryValueKind.DWord:
                    {
                        try
                        {
                            // Data shorter than the width makes BitConverter throw, which turns
                            // into null; longer data reads only its first four bytes.
                            return signed ? BitConverter.ToInt32(data, 0) : (object)BitConverter.ToUInt32(data, 0);
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    }
                case RegistryValueKind.QWord:
                    {
                        try
                        {
                            return signed ? BitConverter.ToInt64(data, 0) : (object)BitConverter.ToUInt64(data, 0);
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    }
                case RegistryValueKind.Binary:
                    // The same array is returned, so the typed value and the byte form share it.
                    return data;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Steps in whole UTF-16 units from start; an odd last byte is no unit. With no terminator
        /// the whole array is treated as the string.
        /// </summary>
        private static int FindStringEnd(byte[] bytes, int start = 0)
        {
            for (int i = start; i + 1 < bytes.Length; i += 2)
            {
                if (bytes[i] == 0 && bytes[i + 1] == 0)
                    return i;
            }
            return bytes.Length;
        }

        private static bool IsIntegerValue(object value)
        {
            return value is int || value is uint;
        }

        private static bool IsLongIntegerValue(object value)
        {
            return value is long || value is ulong;
        }

        /// <summary>
        /// True for both widths, so callers first check the width with IsIntegerValue or
        /// IsLongIntegerValue.
        /// </summary>
        private static bool IsSignedIntegerValue(object value)
        {
            return value is int || value is long;
        }

        private static bool IsUnsignedIntegerValue(object value)
        {
            return value is uint || value is ulong;
        }

        #endregion Methods
    }
}
