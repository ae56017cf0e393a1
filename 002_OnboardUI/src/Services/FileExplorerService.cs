using System.Collections.Generic;
using System.Windows.Forms;

namespace Onboard.UI.Services
{
    /// <summary>
    /// Lets the user pick a local folder.
    /// </summary>
    public class FileExplorerService
    {
        /// <summary>
        /// The picked folder's path, or null when the user cancels.
        /// </summary>
        public IEnumerable<string> OpenFolderPicker()
        {
            using (var dialog = new FolderBrowserDialog { ShowNewFolderButton = false })
            {
                return dialog.ShowDialog() == DialogResult.OK ? new[] { dialog.SelectedPath } : null;
            }
        }
    }
}
