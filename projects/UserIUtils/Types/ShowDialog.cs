namespace UserIUtils.Types
{
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Standard file and folder dialogs; each returns string.Empty when cancelled.
    /// </summary>
    public static class ShowDialog
    {
        /// <summary>
        /// Asks where to save the content, proposing defaultName, and writes it there.
        /// </summary>
        /// <returns>The chosen path.</returns>
        public static string ShowDialogSaveFile(Stream content, string defaultName, string filter = null)
        {
            using (var dialog = new SaveFileDialog { FileName = defaultName ?? string.Empty })
            {
                if (!string.IsNullOrEmpty(filter))
                    dialog.Filter = filter;
                if (dialog.ShowDialog() != DialogResult.OK)
                    return string.Empty;
                using (FileStream file = File.Create(dialog.FileName))
                {
                    if (content.CanSeek)
                        content.Position = 0;
                    content.CopyTo(file);
                }
                return dialog.FileName;
            }
        }

        /// <summary>
        /// Asks for a folder, starting at initialPath.
        /// </summary>
        /// <returns>The chosen folder.</returns>
        public static string ShowDialogDirectorySelected(string initialPath, string description)
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = initialPath ?? string.Empty, Description = description ?? string.Empty })
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : string.Empty;
        }
    }
}
