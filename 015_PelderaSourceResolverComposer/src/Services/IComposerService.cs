/*
 * Resolves dependencies for the given file path and reports whether Composer is installed.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Composer.Services;

public interface IComposerService
{
    Task ResolveDependencies(
        IDependencyResolutionService dependencyResolutionService,
        string fullFilePath);
    Task<bool> IsInstalled();
}
