using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

namespace SettingsLib {
    /// <summary>
    /// Registry-backed settings with a write-back cache; setters only mark entries changed, and
    /// nothing reaches the registry until Save runs.
    /// </summary>
    public class Settings : IDisposable {
        private readonly RegistryKey key;

        private readonly Dictionary<string, CacheEntry> cache = new Dictionary<string, CacheEntry>();
        public Settings(RegistryKey rootKey) {
            // Only these two hives are accepted; comparison is by reference to the static Registry
            // keys, so a separately opened handle to the same hive is rejected.
            if (rootKey == Registry.CurrentUser)
                CanSave = true;
            else if (rootKey == Registry.LocalMachine) {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) {
                    WindowsPrincipal principal = new WindowsPrincipal(identity);
                    CanSave = principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
            } else
                throw new ArgumentException("Root key must be either HKEY_CURRENT_USER or HKEY_LOCAL_MACHINE!");

            // Without save rights the subkey is opened read-only and may be null if absent;
            // getters then fall back to their defaults.
            if (CanSave)
                key = rootKey.CreateSubKey(@"SOFTWARE\Callarix\SecureBoard");
            else
                key = rootKey.OpenSubKey(@"SOFTWARE\Callarix\SecureBoard");
        }

        public BlockInputCondition BlockInputCondition {
            // Never is stored as a deleted value, so an unset registry entry and Never read back
            // the same.
            get => (BlockInputCondition) Enum.Parse(typeof(BlockInputCondition), (string) GetValue(nameof(BlockInputCondition), nameof(BlockInputCondition.Never)));
            set => SetOrDeleteValue(nameof(BlockInputCondition), value == BlockInputCondition.Never ? null : value.ToString(), RegistryValueKind.String);
        }

        public bool CanSave { get; private set; }

        public string CertificateAuthority {
            get => (string)GetValue(nameof(CertificateAuthority), null);
            set => SetOrDeleteValue(nameof(CertificateAuthority), value, RegistryValueKind.String);
        }

        public string CertificateAuthorityCertificateFile {
            get => (string) GetValue(nameof(CertificateAuthorityCertificateFile), null);
            set => SetOrDeleteValue(nameof(CertificateAuthorityCertificateFile), value, RegistryValueKind.String);
        }

        public string CertificateAuthorityPrivateKeyFile {
            get => (string) GetValue(nameof(CertificateAuthorityPrivateKeyFile), null);
            set => SetOrDeleteValue(nameof(CertificateAuthorityPrivateKeyFile), value, RegistryValueKind.String);
        }

        public string CertificateAuthoritySaveDirectory {
            get => (string) GetValue(nameof(CertificateAuthoritySaveDirectory), null);
            set => SetOrDeleteValue(nameof(CertificateAuthoritySaveDirectory), value, RegistryValueKind.String);
        }

        public ConnectionType? ConnectionType {
            // Parsing ignores case here only; a null set deletes the value, and the getter then
            // returns Tcp.
            get => (ConnectionType) Enum.Parse(typeof(ConnectionType), (string)GetValue("Connection", nameof(SettingsLib.ConnectionType.Tcp)), true);
            set => SetOrDeleteValue("Connection", value?.ToString(), RegistryValueKind.String);
        }

        public EventLogEntryType LogLevel {
            get => (EventLogEntryType) Enum.Parse(typeof(EventLogEntryType), (string) GetValue(nameof(LogLevel), nameof(EventLogEntryType.Error)));
            // Error is the default and is saved by deleting the value rather than writing it.
            set => SetOrDeleteValue(nameof(LogLevel), value == EventLogEntryType.Error ? null : value.ToString(), RegistryValueKind.String);
        }

        public string SslKeyLog {
            get => null;
            set { }
        }

        public string TcpHost {
            get => (string)GetValue(nameof(TcpHost), null);
            set => SetOrDeleteValue(nameof(TcpHost), value, RegistryValueKind.String);
        }

        public int TcpPort {
            // Assumes a DWord in the registry; a value stored as another kind makes this cast
            // throw.
            get => (int)GetValue(nameof(TcpPort), 12345);
            set => SetOrDeleteValue(nameof(TcpPort), value, RegistryValueKind.DWord);
        }

        public void Dispose() {
            key?.Dispose();
        }

        public string Export() {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(Dictionary<string, CacheEntry>));
            using (MemoryStream stream = new MemoryStream())
            using (StreamReader reader = new StreamReader(stream)) {
                // The reader is only read after the rewind, so the whole JSON written so far is
                // returned.
                serializer.WriteObject(stream, cache);
                stream.Position = 0;
                return reader.ReadToEnd();
            }
        }

        public void Import(string json) {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(cache.GetType());
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json))) {
                Dictionary<string, CacheEntry> entries = (Dictionary<string, CacheEntry>)serializer.ReadObject(stream);
                // Imported entries overwrite cached ones by name but are written only by a later
                // Save, and only those whose Changed flag came through as true.
                foreach (KeyValuePair<string, CacheEntry> entry in entries)
                    cache[entry.Key] = entry.Value;
            }
        }

        public void Reload() {
            // Clearing drops unsaved changes too; the next reads go back to the registry.
            cache.Clear();
        }

        public void Save() {
            foreach (KeyValuePair<string, CacheEntry> pair in cache) {
                CacheEntry entry = pair.Value;
                if (entry.Changed) {
                    if (entry.Value == null)
                        key.DeleteValue(pair.Key, false);
                    else
                        key.SetValue(pair.Key, entry.Value, entry.ValueKind);

                    entry.Changed = false;
                }
            }
        }

        private object GetValue(string name, object defaultValue) {
            // A cached null that is not a pending delete counts as a miss; the registry value or the
            // default is read instead and replaces the cache entry. A pending delete reads as the
            // default and stays queued for Save.
            if (!cache.ContainsKey(name) || cache[name].Value == null && !cache[name].Changed) {
                Object registryValue = key != null ? key.GetValue(name, defaultValue) : defaultValue;
                cache[name] = new CacheEntry {
                    Value = registryValue
                };
            }
            return cache[name].Value ?? defaultValue;
        }

        private void SetOrDeleteValue(string name, object value, RegistryValueKind valueKind) {
            // Reuses an existing entry so only its fields change.
            if (!cache.ContainsKey(name))
                cache[name] = new CacheEntry();

            cache[name].Value = value;
            cache[name].ValueKind = valueKind;
            cache[name].Changed = true;
        }

        [DataContract]
        private class CacheEntry {
            [DataMember]
            public bool Changed;
            [DataMember]
            public object Value;
            [DataMember]
            public RegistryValueKind ValueKind = RegistryValueKind.None;
        }
    }
}
