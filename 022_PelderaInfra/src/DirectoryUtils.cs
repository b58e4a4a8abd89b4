/*
 * Small filesystem helpers that create a directory if it is missing, delete one recursively if
 * present, empty a directory, and derive a file's path relative to a root directory after
 * normalizing separators.
 */
using System;
using System.IO;

namespace Peldera.Infra
{
    public static class DirectoryUtils
    {
        public static void CreateIfNotExists(this string directoryPath)
        {
            Ensure.NotNullOrWhitespace(nameof(directoryPath), directoryPath);

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }

        public static void DeleteIfExists(string directoryPath)
        {
            Ensure.NotNullOrWhitespace(nameof(directoryPath), directoryPath);

            if (Directory.Exists(directoryPath))
            {
                Directory.Delete(directoryPath, recursive: true);
            }
        }

        public static void Clean(string directoryPath)
        {
            Ensure.NotNullOrWhitespace(nameof(directoryPath), directoryPath);

            DeleteIfExists(directoryPath);
            // Deleting first and then recreating yields an empty directory whether or not it
            // existed before.
            Directory.CreateDirectory(directoryPath);
        }

        public static string GetRelativeFilePath(this string filePath, string rootDirectory)
        {
            string normalizedRootDirectory = NormalizePath(rootDirectory);
            string normalizedFilePath = NormalizePath(filePath);

            int rootDirectoryPathStartIndex = normalizedFilePath.IndexOf(normalizedRootDirectory, StringComparison.InvariantCultureIgnoreCase);
            // The root must match at index 0, ignoring case, and end on a path boundary: "C:/root"
            // accepts "C:/root/sub/f.txt" but rejects "C:/rootX/f.txt".
            Ensure.That("rootDirectory must be at the start of filePath", rootDirectoryPathStartIndex == 0
                && (normalizedFilePath.Length == normalizedRootDirectory.Length
                    || normalizedRootDirectory.EndsWith('/')
                    || normalizedFilePath[normalizedRootDirectory.Length] == '/'));
            // For "C:\root\sub\f.txt" and "C:\root" this returns "sub/f.txt"; when both paths are
            // equal it returns an empty string.
            return normalizedFilePath[normalizedRootDirectory.Length..].TrimStart('/');
        }

        private static string NormalizePath(string path)
        {
            // Backslashes become forward slashes and doubled slashes collapse, so both paths are
            // compared in one form.
            return path.Replace("\\", "/").Replace("//", "/");
        }
    }
}
