using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;

namespace Peldera.SourceResolver.PackageManagersDomain
{
    public static class PathUtil
    {
        /// <summary>
        /// Sanitizes file path to match OS requirements.
        /// </summary>
        /// <param name="operatingSystemProvider">Indicates if the current OS is Windows</param>
        /// <param name="filePath">File path of file to be executed</param>
        /// <returns>Sanitized file path</returns>
        public static string SanitizeFilePath(IOperatingSystemProvider operatingSystemProvider, string filePath)
        {
            // Paths with no space, and null or empty paths, come back as they are.
            if (string.IsNullOrEmpty(filePath) || !filePath.Contains(' ')) { return filePath; }

            // Windows gets the whole path in double quotes; elsewhere each space is escaped with a
            // backslash, e.g. "a b/c d" becomes "a\ b/c\ d".
            return operatingSystemProvider.IsWindows() ? $"\"{filePath}\"" : $"{filePath.Replace(" ", "\\ ")}";
        }

        /// <summary>
        /// True when filePath is the directory itself or lies under it, on whole folder names, so a
        /// directory "a" holds "a/b" but not "ab"; an empty directory holds every path.
        /// </summary>
        public static bool IsSameOrUnderDirectory(IPath path, string filePath, string directory)
        {
            return directory.Length == 0
                   || filePath == directory
                   || filePath.StartsWith(directory + path.DirectorySeparatorChar)
                   || filePath.StartsWith(directory + path.AltDirectorySeparatorChar);
        }
    }
}
