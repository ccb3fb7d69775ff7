using System;
using System.IO;
using System.Windows.Forms;

namespace DalriLin
{
    // Things relating to wizard Files.
    partial class GalveRelBase
    {
        /// <summary>Checks file correctness.</summary>
        private static bool IsValidFile(string path) => File.Exists(path);

        /// <summary>Checks folder correctness.</summary>
        private static bool IsValidFolder(string path) => Directory.Exists(path);

        /// <summary>Checks the validity of a path.</summary>
        private static bool IsValidPath(string path)
        {
            try
            {
                // Only the form of the path is checked. Empty, null or malformed paths throw,
                // while paths to folders that do not exist still pass.
                Path.GetFullPath(path);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>Opens a browse dialog for a file.</summary>
        protected bool BrowseFile(TextBox textBox, bool load, string filter, string defaultExt = null)
        {
            // Set up a load/save file dialog.
            using FileDialog _dialog = load ? new OpenFileDialog() : new SaveFileDialog();
            _dialog.Filter = filter;
            _dialog.DefaultExt = defaultExt ?? string.Empty;
            // Use the existing file in the textbox.
            try { _dialog.FileName = Path.GetFileName(textBox.Text); }
            catch (Exception) { }
            // A path that cannot be parsed leaves the dialog on its default folder instead of
            // failing the browse.
            try { _dialog.InitialDirectory = Path.GetDirectoryName(textBox.Text); }
            catch (Exception) { try { _dialog.InitialDirectory = null; } catch (Exception) { } }

            // Select a filename from dialog.
            if (_dialog.ShowDialog(this) != DialogResult.OK) return false;
            // Setting the text raises TextChanged, which revalidates the page.
            textBox.Text = _dialog.FileName;
            return true;
        }

        /// <summary>Opens a browse dialog for a folder.</summary>
        protected bool BrowseFolder(TextBox textBox, string msg = null)
        {
            // Set up a folder browse dialog.
            using var _dialog = new FolderBrowserDialog() { Description = msg };
            // Same fallback as BrowseFile: a bad path leaves the dialog's default selection.
            try { _dialog.SelectedPath = textBox.Text; }
            catch (Exception) { try { _dialog.SelectedPath = null; } catch (Exception) { } }

            // Select a folder from dialog.
            if (_dialog.ShowDialog(this) != DialogResult.OK) return false;
            textBox.Text = _dialog.SelectedPath;
            return true;
        }
    }
}
