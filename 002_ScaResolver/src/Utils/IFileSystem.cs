/*
 * Returns the paths of files under a path that match a search pattern.
 */
using System.Collections.Generic;

namespace ScaResolver.Utils;

public interface IFileSystem
{
    IEnumerable<string> EnumerateFiles(string path, string searchPattern);
}
