/*
 * Groups registry settings under one key name in a dictionary keyed by setting name, one entry per
 * name, and lets callers look settings up or enumerate them as name and setting pairs.
 */
using System.Collections;
using System.Collections.Generic;

namespace SecureBoardSettings
{
    internal class RegistrySettings : IEnumerable<KeyValuePair<string, RegistrySetting>>
    {
        #region Properties

        public string Key { get; }

        public bool HasValues => _settings.Count > 0;

        #endregion Properties

        #region Constructors

        public RegistrySettings(string key)
        {
            // A null, empty or whitespace key name is rejected with ArgumentException.
            if (string.IsNullOrWhiteSpace(key))
                throw new System.ArgumentException("Invalid key name", nameof(key));

            Key = key;
        }

        #endregion Constructors

        #region Fields

        private readonly Dictionary<string, RegistrySetting> _settings = new Dictionary<string, RegistrySetting>();

        #endregion Fields

        #region Methods

        /// <summary>
        /// A setting whose name is already present replaces the earlier one.
        /// </summary>
        public void Add(RegistrySetting setting)
        {
            _settings[setting.Name] = setting;
        }

        public bool HasSetting(string name)
        {
            return _settings.ContainsKey(name);
        }

        /// <summary>
        /// An unknown name gives null instead of throwing; a null name still throws, since only
        /// KeyNotFoundException is caught.
        /// </summary>
        public RegistrySetting GetSetting(string name)
        {
            try
            {
                return _settings[name];
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _settings.GetEnumerator();
        }

        public IEnumerator<KeyValuePair<string, RegistrySetting>> GetEnumerator()
        {
            return _settings.GetEnumerator();
        }

        #endregion Methods
    }
}
