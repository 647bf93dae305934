using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DXGameBase
{
    /// <summary>
    /// Controls the persisting of certain data figures and
    /// supports the user's ability to name and save files.<br/>
    /// This class holds all the logic for naming the request being made, and
    /// the file extensions as well.<br/>
    /// </summary>
    class AskFileDialog
    {
        private static string s_registryRoot = "HKEY_CURRENT_USER\\Software\\SoldeTo\\MahJong.Net";

        /// <summary>
        /// Image picker covering the formats listed in the filter.
        /// </summary>
        public static string AskTheUserForAnImageFileName(bool _isSave, string _theID)
        {
            string extensions = "*.bmp;*.jpg;*.jpeg;*.gif;*.png;*.tga";
            return AskTheUserForFileName(_isSave, _theID, extensions);
        }

        /// <summary>
        /// Opens a save or open dialog primed with the last file chosen for _theID, stores the
        /// result under that ID in the current user's registry, and returns the file name, which is
        /// empty when the dialog was cancelled.
        /// </summary>
        public static string AskTheUserForFileName(bool _isSave, string _theID, string _exts)
        {
            object file = null;
            // try to find the previous use of this request
            try
            {
                // Registry errors are swallowed so that a missing or unreadable key only means no
                // remembered file.
                file = Registry.GetValue(s_registryRoot, _theID, null);
            }
            catch
            {
            }
            FileDialog theDialog = _isSave ? (FileDialog)new SaveFileDialog() : new OpenFileDialog();
            theDialog.AutoUpgradeEnabled = true;
            theDialog.Filter = "Known Files(" + _exts + ")|" + _exts + "|All files (*.*)|*.*";
            if (!_isSave)
            {
                //Multiselect, could not be used here because INMO designers want to use the same dlg for loading/saving image files.
                ((OpenFileDialog)theDialog).Multiselect = false;
                theDialog.CheckFileExists = true;
                theDialog.CheckPathExists = true;
                theDialog.DereferenceLinks = true;
            }
            theDialog.RestoreDirectory = true;
            theDialog.Title = _theID + ": Select the file to be processed.";
            if (file != null && (string)file != "")
            {
                theDialog.FileName = (string)file;
                // The folder is taken with the platform's own separator.
                theDialog.InitialDirectory = System.IO.Path.GetDirectoryName((string)file);
            }
            if (theDialog.ShowDialog() != DialogResult.OK)
                return "";
            try
            {
                // Only a chosen file is remembered.
                Registry.SetValue(s_registryRoot, _theID, theDialog.FileName);
            }
            catch
            {
            }
            return theDialog.FileName;
        }
    }
}
