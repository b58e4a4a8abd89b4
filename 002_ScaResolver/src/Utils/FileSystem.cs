/*
 * Lists files matching a search pattern in one directory, returning an empty sequence instead of
 * failing when that directory is absent.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ScaResolver.Utils;

public class FileSystem : IFileSystem
{
    public IEnumerable<string> EnumerateFiles(string path, string searchPattern)
    {
        if (Directory.Exists(path))
        {
            return Directory.EnumerateFiles(path, searchPattern);
        }

        return Enumerable.Empty<string>();
    }
}
