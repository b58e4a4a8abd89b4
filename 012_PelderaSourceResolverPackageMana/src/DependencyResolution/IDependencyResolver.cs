/*
 * Contract for resolving one manifest file, given relative to a base directory, into dependency
 * results. The NewTree variant takes the same arguments with the options first, so argument order
 * differs between the two methods.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

public interface IDependencyResolver
{
    Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions);
    Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath);
}
