using System.Diagnostics;
using Microsoft.Win32;
using SettingsLib;
using Xunit;

namespace Tests.Libraries
{
    public class SettingsTests
    {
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
            using (var settings = new Settings(Registry.CurrentUser))
            {
                settings.BlockInputCondition = BlockInputCondition.WhenConnected;
                settings.LogLevel = EventLogEntryType.Information;
                settings.CertificateAuthority = "PEM";
                settings.TcpPort = 4242;
                settings.Save();
            }

            using (var settings = new Settings(Registry.CurrentUser))
            {
                Assert.True(settings.CanSave);
                Assert.Equal(BlockInputCondition.WhenConnected, settings.BlockInputCondition);
                Assert.Equal(EventLogEntryType.Information, settings.LogLevel);
                Assert.Equal("PEM", settings.CertificateAuthority);
                Assert.Equal(4242, settings.TcpPort);
                Reset(settings);
            }

            using (var settings = new Settings(Registry.CurrentUser))
            {
                Assert.Equal(BlockInputCondition.Never, settings.BlockInputCondition);
                Assert.Equal(EventLogEntryType.Error, settings.LogLevel);
                Assert.Null(settings.CertificateAuthority);
                Assert.Equal(ConnectionType.Tcp, settings.ConnectionType);
            }
        }

        [Fact]
        public void ExportedChangesImportIntoAnotherInstanceAndSave()
        {
            string json;
            using (var settings = new Settings(Registry.CurrentUser))
            {
                settings.BlockInputCondition = BlockInputCondition.Always;
                settings.CertificateAuthority = "CA";
                json = settings.Export();
            }

            using (var settings = new Settings(Registry.CurrentUser))
            {
                settings.Import(json);
                settings.Save();
            }

            using (var settings = new Settings(Registry.CurrentUser))
            {
                Assert.Equal(BlockInputCondition.Always, settings.BlockInputCondition);
                Assert.Equal("CA", settings.CertificateAuthority);
                Reset(settings);
            }
        }
    }
}
