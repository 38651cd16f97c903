using System;
using System.IO;
using Agilent.IQ.IQT;
using Xunit;

// The tests share one install root (tests/root, the parent of the folder they run from).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.IQ.Tests
{
    /// <summary>
    /// Lays out products in the tests' install root.
    /// </summary>
    internal static class TestRoot
    {
        public static string Path
        {
            get { return ProductHelper.AppBasePath; }
        }

        /// <summary>
        /// Removes every product, backup and working report of the install root.
        /// </summary>
        public static void Reset()
        {
            foreach (string folder in new[] { "IQProducts", "IQConfigFiles", "OldIQProducts" })
            {
                string full = System.IO.Path.Combine(Path, folder);
                if (Directory.Exists(full))
                {
                    Directory.Delete(full, true);
                }
            }
            foreach (string html in Directory.GetFiles(Path, "*.html"))
            {
                File.Delete(html);
            }
        }

        /// <summary>
        /// Writes a file below the install root, creating its folder, and returns its full path.
        /// </summary>
        public static string Write(string relativePath, string text)
        {
            string full = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
            return full;
        }

        /// <summary>
        /// Writes a reference file listing the given files (path, checksum pairs).
        /// </summary>
        public static string WriteReference(string relativePath, string type, string description, params string[] pathsAndChecksums)
        {
            string files = string.Empty;
            for (int i = 0; i < pathsAndChecksums.Length; i += 2)
            {
                files += string.Format("<File Path=\"{0}\" Checksum=\"{1}\" />", pathsAndChecksums[i], pathsAndChecksums[i + 1]);
            }
            return Write(relativePath, string.Format("<Reference><Type>{0}</Type><Id>ID-{0}</Id><Description>{1}</Description>{2}</Reference>", type, description, files));
        }
    }
}
