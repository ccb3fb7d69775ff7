/*
 * Loads a .reg file through RegistryFile and picks its settings block, the 64-bit key first and
 * the 32-bit key second. It reads three named values into string properties and builds a
 * localized, labelled list from them. Both happen once, inside the constructor. Save and Path pass
 * straight through to the wrapped file.
 */
using System.Collections.Generic;
using System.IO;
using CommonLib;
using static LocalizationLib.Localization;

namespace SecureBoardSettings
{
    /// <summary>
    /// Presents a loaded .reg file as a list of labelled properties for display. Construction
    /// throws if the file has neither the 64-bit nor the 32-bit key.
    /// </summary>
    internal class SecureBoardRegFile : IFile
    {
        #region Properties

        public bool HasData => _file?.HasData ?? false;

        public string BlockInput { get; private set; }
        public string LogLevel { get; private set; }
        public string CertificateAuthority { get; private set; }

        #endregion Properties

        #region Constructors

        private SecureBoardRegFile(RegistryFile file)
        {
            _file = file;

            // SetProperties runs inside the constructor, so its exception propagates out of Load
            // and no partly filled object is returned.
            SetProperties();
        }

        #endregion Constructors

        #region Fields

        private readonly RegistryFile _file;
        private readonly List<FileProperty> _properties = new List<FileProperty>();

        #endregion Fields

        #region Static Methods

        public static SecureBoardRegFile Load(string path)
        {
            if (path == null)
                throw new System.ArgumentNullException(nameof(path));

            return new SecureBoardRegFile(RegistryFile.Load(path));
        }

        #endregion Static Methods

        #region Methods

        public void Save()
        {
            _file?.Save();
        }

        private void SetProperties()
        {
            // Clearing first means a second run rebuilds the list instead of appending duplicate
            // entries.
            _properties.Clear();

            // The WOW6432Node path is tried first, then the plain path, because an export writes
            // whichever path matches the exporting system's bitness.
            RegistrySettings settings = _file?.GetSettings(Settings.KeyName64);
            if (settings == null)
                settings = _file?.GetSettings(Settings.KeyName32);

            if (settings == null)
                throw new InvalidDataException("SECURE BOARD settings not found");

            if (settings.HasSetting(Settings.BlockInputRegName))
            {
                // GetValue gives the text form of whatever object the setting holds, so a numeric
                // value appears as its decimal digits.
                BlockInput = settings.GetSetting(Settings.BlockInputRegName).GetValue();
                _properties.Add(FileProperty.MakeFilePropertyInformation(_("BlockInput"), BlockInput));
            }
            else BlockInput = null;

            if (settings.HasSetting(Settings.LogLevelRegName))
            {
                LogLevel = settings.GetSetting(Settings.LogLevelRegName).GetValue();
                _properties.Add(FileProperty.MakeFilePropertyInformation(_("LogLevel"), LogLevel));
            }
            else LogLevel = null;

            if (settings.HasSetting(Settings.CertificateAuthorityRegName))
            {
                CertificateAuthority = settings.GetSetting(Settings.CertificateAuthorityRegName).GetValue();

                // Counts the PEM "BEGIN CERTIFICATE" markers. The loop condition is start > 0, so
                // a marker at index 0 is not counted; a value that starts directly with the marker
                // reports no certificates.
                int count = 0;
                for (int start = CertificateAuthority.IndexOf("BEGIN CERTIFICATE");
                     start > 0;
                     start = CertificateAuthority.IndexOf("BEGIN CERTIFICATE", start + 1))
                {
                    count++;
                }

                // The count only picks the wording. For example, 3 markers gives "3 Certificate
                // Authorities" through the format string, and 1 marker uses the singular text.
                switch (count)
                {
                    case 0:
                        // The label is still listed, with a null value, so the user can see the
                        // setting exists even though no certificate was counted.
                        _properties.Add(FileProperty.MakeFilePropertyInformation(_("CertificateAuthority"), null));
                        break;
                    case 1:
                        _properties.Add(FileProperty.MakeFilePropertyInformation(_("CertificateAuthority"), _("1 Certificate Authority")));
                        break;
                    default:
                        _properties.Add(FileProperty.MakeFilePropertyInformation(_("CertificateAuthority"), string.Format(_("{0} Certificate Authorities"), count)));
                        break;
                }

            }
            else
            {
                CertificateAuthority = null;
            }
        }

        #endregion Methods

        #region IFile

        /// <summary>
        /// The empty setter discards assignments, so Path always reflects the wrapped file and is
        /// null when there is none.
        /// </summary>
        public string Path { get => _file?.Path; private set { } }
        public string Description { get; private set; }
        /// <summary>
        /// This exposes the same list that SetProperties fills, as a read-only view rather than a
        /// copy.
        /// </summary>
        public IReadOnlyList<FileProperty> Properties => _properties;

        #endregion IFile
    }
}
