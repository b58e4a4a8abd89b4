/*
 * A lockfile parser reports through ValidateFile whether it accepts a given lockfile, and
 * ParseFile turns that file into dependency records keyed by string.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Yarn.DependencyProvider;
using Peldera.SourceResolver.Yarn.Services;

namespace Peldera.SourceResolver.Yarn.DependencyProvider;

public interface IYarnLockParser
{
    Dictionary<string, YarnPackageLockDependency> ParseFile(string lockFilePath);

    public bool ValidateFile(string lockFilePath);
}
