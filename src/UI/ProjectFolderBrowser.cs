using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RALRAREX.Application.UI
{
    /// <summary>
    /// Chooses project folders: a proposal for a new project, or the user's pick in a folder dialog.
    /// </summary>
    static class ProjectFolderBrowser
    {
        /// <summary>
        /// A folder named after the project beside the most recent project (else in the documents
        /// folder) that does not exist yet.
        /// </summary>
        public static string GetSuitableStorageFolder(string name, IEnumerable<string> recentProjects)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');

            var recent = recentProjects?.FirstOrDefault(f => !string.IsNullOrEmpty(f));
            var parent = recent != null ? Path.GetDirectoryName(recent.TrimEnd('\\', '/')) : null;
            if (string.IsNullOrEmpty(parent))
                parent = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            var folder = Path.Combine(parent, name);
            for (int i = 2; Directory.Exists(folder); i++)
                folder = Path.Combine(parent, name + " " + i);
            return folder;
        }

        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        public static string Open(string initialFolder, bool createIfNotExists)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = createIfNotExists;
                if (!string.IsNullOrEmpty(initialFolder))
                    dialog.SelectedPath = initialFolder;

                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return null;

                if (createIfNotExists && !Directory.Exists(dialog.SelectedPath))
                    Directory.CreateDirectory(dialog.SelectedPath);
                return dialog.SelectedPath;
            }
        }
    }
}
