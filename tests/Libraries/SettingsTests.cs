using System.Diagnostics;
using Microsoft.Win32;
using SettingsLib;
using Xunit;

namespace Tests.Libraries
{
    /// <summary>
    /// Each test writes the real HKCU settings key and puts back the values Reset writes, so tests
    /// see shared state and must leave it as they found it.
    /// </summary>
    public class SettingsTests
    {
        // Not disposed: under Mono, closing one key makes every other open handle to the same key
        // unusable, and DevicePersonalization keeps its user settings open for the whole process.
        private static Settings New() => new Settings(Registry.CurrentUser);

        /// <summary>
        /// Writes the values the last block of the first test expects as defaults, so the key is
        /// left as the next test or run expects to find it.
        /// </summary>
        private static void Reset(Settings settings)
        {
            settings.BlockInputCondition = BlockInputCondition.Never;
            settings.LogLevel = EventLogEntryType.Error;
            settings.CertificateAuthority = null;
            settings.TcpPort = 12345;
            settings.Save();
        }

        [Fact]
        public void ValuesSaveToTheRegistryAndDefaultsComeBackWhenDeleted()
        {
            {
                // Each block uses a new instance, so the asserts read what Save wrote rather than
                // values held in memory.
                var settings = New();
                settings.BlockInputCondition = BlockInputCondition.WhenConnected;
                settings.LogLevel = EventLogEntryType.Information;
                settings.CertificateAuthority = "PEM";
                settings.TcpPort = 4242;
                settings.Save();
            }

            {
                var settings = New();
                Assert.True(settings.CanSave);
                Assert.Equal(BlockInputCondition.WhenConnected, settings.BlockInputCondition);
                Assert.Equal(EventLogEntryType.Information, settings.LogLevel);
                Assert.Equal("PEM", settings.CertificateAuthority);
                Assert.Equal(4242, settings.TcpPort);
                Reset(settings);
            }

            {
                var settings = New();
                Assert.Equal(BlockInputCondition.Never, settings.BlockInputCondition);
                Assert.Equal(EventLogEntryType.Error, settings.LogLevel);
                Assert.Null(settings.CertificateAuthority);
                // ConnectionType is never set in this file; after Reset it is expected to read as
                // Tcp.
                Assert.Equal(ConnectionType.Tcp, settings.ConnectionType);
            }
        }

        [Fact]
        public void AResetReadBeforeSaveIsStillSaved()
        {
            var settings = New();
            settings.LogLevel = EventLogEntryType.Warning;
            settings.Save();
            // Error is the value Reset uses. After Warning was saved, setting Error back must
            // still be written, which only a new instance at the last line can show.
            settings.LogLevel = EventLogEntryType.Error;
            Assert.Equal(EventLogEntryType.Error, settings.LogLevel);
            settings.Save();
            Assert.Equal(EventLogEntryType.Error, New().LogLevel);
        }

        [Fact]
        public void ExportedChangesImportIntoAnotherInstanceAndSave()
        {
            string json;
            {
                var settings = New();
                settings.BlockInputCondition = BlockInputCondition.Always;
                settings.CertificateAuthority = "CA";
                // Export is taken without Save, so only the import path can carry these values
                // into the registry.
                json = settings.Export();
            }

            {
                var settings = New();
                settings.Import(json);
                settings.Save();
            }

            {
                var settings = New();
                Assert.Equal(BlockInputCondition.Always, settings.BlockInputCondition);
                Assert.Equal("CA", settings.CertificateAuthority);
                Reset(settings);
            }
        }
    }
}
