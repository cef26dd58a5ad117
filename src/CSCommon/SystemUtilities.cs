using System.IO;
using System.Reflection;

namespace CSCommon
{
    /// <summary>
    /// File system helpers: the running program's file and relative or resolved paths.
    /// </summary>
    public static class SystemUtilities
    {
        /// <summary>
        /// Gets the file of the running program's entry assembly.
        /// </summary>
        public static string GetExePath()
        {
            Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return entry.Location;
        }

        /// <summary>
        /// Gets toPath relative to fromDirectory (the current folder when it is empty). A relative
        /// toPath is given back as it is.
        /// </summary>
        public static string GetRelativePath(string fromDirectory, string toPath)
        {
            if (string.IsNullOrEmpty(toPath) || !Path.IsPathRooted(toPath))
            {
                return toPath;
            }

            if (string.IsNullOrEmpty(fromDirectory))
            {
                fromDirectory = Directory.GetCurrentDirectory();
            }

            return Path.GetRelativePath(fromDirectory, toPath);
        }

        /// <summary>
        /// Gets the absolute form of path, taken relative to the folder of the file baseFilePath.
        /// </summary>
        public static string ResolvePath(string baseFilePath, string path)
        {
            string baseDirectory = Path.GetDirectoryName(Path.GetFullPath(baseFilePath));
            return Path.GetFullPath(path, baseDirectory);
        }
    }
}
