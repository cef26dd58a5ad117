using System;
using System.Collections.Generic;
using System.IO;
using ResourceCore.Properties;

namespace ResourceCore
{
    /// <summary>
    /// Reads the SDK settings that the compiler and the module share.
    /// </summary>
    public static class CoreUtility
    {
        /// <summary>
        /// The environment variable that lists the SDK's include folders, separated as in PATH.
        /// </summary>
        public const string SdkIncludeVariable = "RESOURCECORE_SDK_INCLUDE";

        /// <summary>
        /// Gets the SDK's include folders that exist. When none is set, the list is empty and the
        /// message tells that the SDK was not found.
        /// </summary>
        public static List<string> GetSystemIncludeDirectories(out string message)
        {
            message = string.Empty;
            List<string> directories = new List<string>();
            string setting = Environment.GetEnvironmentVariable(SdkIncludeVariable);
            if (!string.IsNullOrEmpty(setting))
            {
                foreach (string directory in setting.Split(Path.PathSeparator))
                {
                    if (directory.Trim().Length > 0 && Directory.Exists(directory.Trim()))
                    {
                        directories.Add(directory.Trim());
                    }
                }
            }

            if (directories.Count == 0)
            {
                message = Resources.errBrewMpSdkNotSet;
            }

            return directories;
        }
    }
}
