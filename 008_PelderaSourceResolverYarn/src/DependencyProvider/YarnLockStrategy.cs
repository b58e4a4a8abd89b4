/*
 * Picks a lockfile parser at runtime by asking each injected IYarnLockParser to validate the file,
 * then handing parsing to the first one that accepts it.
 */
namespace Peldera.SourceResolver.Yarn.DependencyProvider;

public interface IYarnLockStrategy
{
    public Dictionary<string, YarnPackageLockDependency> ParseFile(string lockFilePath);
}

public sealed class YarnLockStrategy : IYarnLockStrategy
{
    private readonly IEnumerable<IYarnLockParser> _yarnLockParser;

    public YarnLockStrategy(IEnumerable<IYarnLockParser> yarnLockParser)
    {
        _yarnLockParser = yarnLockParser;
    }

    public Dictionary<string, YarnPackageLockDependency> ParseFile(string lockFilePath)
    {
        // Enumeration order decides which parser wins when several accept the same file.
        var parser = _yarnLockParser.FirstOrDefault(a => a.ValidateFile(lockFilePath));
        if (parser != null)
        {
            return parser.ParseFile(lockFilePath);
        }

        throw new Exception("yarn lockfile is in a non supported version");
    }
}
