/*
 * Holds the Poetry manifest and lock file names, and two output-line prefixes that the tree parser
 * skips.
 */
namespace Peldera.SourceResolver.Poetry;

public static class Constants
{
    public const string ManifestFileName = "pyproject.toml";
    public const string LockFileName = "poetry.lock";
    public const string PoetryVirtualEnvCreationMessage = "Creating virtualenv ";
    public const string PythonUsing = "Using python";
}
