// Stand-in for Ookii.Dialogs.Wpf's VistaFolderBrowserDialog, shown through the Windows Forms
// folder browser. Only the members this program uses are here.
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; }

        /// <summary>
        /// Lets the user pick a folder; true (and SelectedPath set) on OK, false otherwise.
        /// </summary>
        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = SelectedPath })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }

                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
