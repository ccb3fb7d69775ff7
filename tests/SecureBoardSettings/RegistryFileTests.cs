using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using SecureBoardSettings;
using Xunit;

namespace Tests.SecureBoardSettings
{
    public class RegistryFileTests
    {
        /// <summary>
        /// Unique name in the temp folder. With no text no file is created, which the
        /// FileNotFoundException case relies on.
        /// </summary>
        private static string TempFile(string text = null, Encoding encoding = null)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".reg");
            if (text != null) File.WriteAllText(path, text, encoding ?? Encoding.UTF8);
            return path;
        }

        [Fact]
        public void ExportedValueKindsReadBack()
        {
            // Three PEM blocks make the value long enough to force wrapped hex lines.
            string path = TempFile(), pem = string.Concat(Enumerable.Repeat("-----BEGIN CERTIFICATE-----\nMIIB\n-----END CERTIFICATE-----\n", 3));
            using (var export = new RegistryExport(path, false))
            {
                export.Init();
                // The key mixes '/' and '\'; the header assert shows it written with backslashes
                // only.
                export.SetKey("HKEY_LOCAL_MACHINE/SOFTWARE\\A\\B");
                export.WriteSetting("S", "say \"x\" \\ y");
                // -2 is written as its 32-bit two's-complement form, dword:fffffffe.
                export.WriteSetting("D", -2);
                new RegistrySetting("CA", pem, false, true).Write(export);
                new RegistrySetting("M", new[] { "a", "b" }).Write(export);
                new RegistrySetting("Q", 7L).Write(export);
                export.Close();
            }
            string text = File.ReadAllText(path);
            Assert.StartsWith("Windows Registry Editor Version 5.00\r\n\r\n[HKEY_LOCAL_MACHINE\\SOFTWARE\\A\\B]\r\n", text);
            Assert.Contains("\"D\"=dword:fffffffe", text);
            // This value is written as hex(1) UTF-16 bytes, yet it reads back below as a String.
            Assert.Contains("\"CA\"=hex(1):2d,00,", text);
            Assert.Contains(",\\\r\n  ", text);
            // Wrapped hex lines end in ",\" and continue indented by two spaces, keeping every
            // line within 80 characters.
            Assert.True(text.Split('\n').All(l => l.Length <= 80));

            // Lower case and mixed separators still find the key, so lookup ignores case and
            // treats '/' like '\'.
            var settings = RegistryFile.Load(path).GetSettings("hkey_local_machine\\software/a\\b");
            Assert.Equal("say \"x\" \\ y", settings.GetSetting("S").GetValue());
            Assert.True(settings.GetSetting("D").GetValue(out int d) && d == -2);
            Assert.Equal(RegistryValueKind.String, settings.GetSetting("CA").Type);
            Assert.Equal(pem, settings.GetSetting("CA").GetValue());
            Assert.True(settings.GetSetting("M").GetValue(out System.Collections.Generic.IEnumerable<string> m) && m.SequenceEqual(new[] { "a", "b" }));
            Assert.True(settings.GetSetting("Q").GetValue(out long q) && q == 7);
        }

        [Fact]
        public void SettingsReadFromTheRegistryAreExported()
        {
            // S starts with the value from the file, and Read then replaces it with "b" from the
            // key. Q is made from a name only and takes its value and QWord kind from the key.
            string path = TempFile("REGEDIT4\r\n[K]\r\n\"S\"=hex(1):61,00,00,00\r\n");
            RegistrySetting s = RegistryFile.Load(path).GetSettings("K").GetSetting("S"), q = new RegistrySetting("Q");
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RegistryFileTests"))
            {
                key.SetValue("S", "b");
                key.SetValue("Q", 7L, RegistryValueKind.QWord);
                s.Read(key);
                q.Read(key);
            }
            using (var export = new RegistryExport(path, false))
            {
                export.Init();
                export.SetKey("K");
                s.Write(export);
                q.Write(export);
                export.Close();
            }
            var settings = RegistryFile.Load(path).GetSettings("K");
            Assert.Equal("b", settings.GetSetting("S").GetValue());
            Assert.True(settings.HasSetting("Q") && settings.GetSetting("Q").GetValue(out long v) && v == 7);
        }

        [Fact]
        public void HandWrittenFilesAndErrors()
        {
            // A REGEDIT4 header, a comment line, a blank line and a continued hex line with a
            // four-space indent must all parse. dword digits are hex, so 0000002a is 42.
            string path = TempFile("REGEDIT4\r\n; comment\r\n\r\n[HKEY_CURRENT_USER\\X]\r\n\"B\"=hex:01,02,\\\r\n    03\r\n\"U\"=dword:0000002a\r\n", Encoding.Default);
            var file = RegistryFile.Load(path);
            Assert.True(file.HasData);
            // A key missing from the file gives null, not an exception.
            Assert.Null(file.GetSettings("HKEY_CURRENT_USER\\Y"));
            Assert.True(file.GetSettings("HKEY_CURRENT_USER\\X").GetSetting("B").GetValue(out System.Collections.Generic.IEnumerable<byte> b) && b.SequenceEqual(new byte[] { 1, 2, 3 }));
            Assert.True(file.GetSettings("HKEY_CURRENT_USER\\X").GetSetting("U").GetValue(out uint u) && u == 42);

            // No file throws FileNotFoundException. A file without a header, or one with bad hex
            // digits, throws InvalidDataException.
            Assert.Throws<FileNotFoundException>(() => RegistryFile.Load(TempFile()));
            Assert.Throws<InvalidDataException>(() => RegistryFile.Load(TempFile("just text")));
            Assert.Throws<InvalidDataException>(() => RegistryFile.Load(TempFile("REGEDIT4\r\n[K]\r\n\"B\"=hex:zz\r\n")));
        }

        [Fact]
        public void LoadedDWordAboveIntMaxIsWrittenToTheRegistry()
        {
            // ffffffff does not fit in an int. Writing it stores the same 32 bits, which read back
            // as -1.
            var setting = RegistryFile.Load(TempFile("REGEDIT4\r\n[K]\r\n\"U\"=dword:ffffffff\r\n")).GetSettings("K").GetSetting("U");
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RegistryFileTests"))
            {
                setting.Write(key);
                Assert.Equal(-1, key.GetValue("U"));
            }
        }

        [Theory]
        [InlineData(0, "")]
        [InlineData(1, "1 Certificate Authority")]
        [InlineData(2, "2 Certificate Authorities")]
        public void SecureBoardRegFileCountsCertificates(int count, string shown)
        {
            // The "x" prefix keeps the value from starting with a certificate. Zero blocks must
            // show an empty value, and either null or "" passes.
            string pem = "x" + string.Concat(Enumerable.Repeat("-----BEGIN CERTIFICATE-----\nMIIB\n-----END CERTIFICATE-----\n", count));
            string path = TempFile();
            using (var export = new RegistryExport(path, false))
            {
                export.Init();
                export.SetKey(Settings.KeyName32);
                new RegistrySetting(Settings.CertificateAuthorityRegName, pem, false, true).Write(export);
                export.Close();
            }
            var file = SecureBoardRegFile.Load(path);
            Assert.Equal(pem, file.CertificateAuthority);
            Assert.Equal(shown, file.Properties.Single().Value ?? "");
        }
    }
}
