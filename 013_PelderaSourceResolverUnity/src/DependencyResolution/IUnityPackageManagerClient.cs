/*
 * Contract for reading a Unity project's package files relative to a base directory. The lock file
 * becomes full entries keyed by package name, and the manifest or a bundled package file becomes a
 * map from name to version.
 */
using Peldera.SourceResolver.Unity.DependencyResolution.Models.LockFile;

namespace Peldera.SourceResolver.Unity.DependencyResolution;

public interface IUnityPackageManagerClient
{
    Task<IDictionary<string, PackageLockDependencyEntry>> ResolveLock(string baseDirectory, string relativeFilePath);
    
    Task<IDictionary<string, string>> Resolve(string baseDirectory, string relativeFilePath);
    
    Task<IDictionary<string, string>> ResolveTransitive(string baseDirectory, string packagesDirectory);
}
