/*
 * Walks up the parent directories from the test binaries' folder and exposes the first matching
 * sysdata folder as DIR.
 */
using System;
using System.IO;

namespace RALRAREX.Tests
{
    /// <summary>
    /// The repository's sysdata/ folder, found upwards from the test's folder.
    /// </summary>
    static class Sysdata
    {
        /// <summary>
        /// Find runs once, when the type is initialised. If no folder is found, the exception
        /// surfaces as a TypeInitializationException the first time DIR is used.
        /// </summary>
        public static readonly string DIR = Find();

        private static string Find()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var sysdata = Path.Combine(dir.FullName, "sysdata");
                // A folder counts as sysdata only if it contains basisdaten/nuklide.txt.
                if (File.Exists(Path.Combine(sysdata, "basisdaten", "nuklide.txt")))
                {
                    return sysdata;
                }
            }
            throw new DirectoryNotFoundException("sysdata");
        }
    }
}
