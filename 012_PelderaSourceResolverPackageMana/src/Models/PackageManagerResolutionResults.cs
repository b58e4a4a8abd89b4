/*
 * Immutable bundle of what one package manager run produced: a sequence of dependency results, a
 * container result and a flag for runs with nothing to do. Every argument is optional; for example
 * new PackageManagerResolutionResults(hadNothingToDo: true) leaves both results null, so readers
 * must check for null.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.Models;

[ExcludeFromCodeCoverage]
public sealed class PackageManagerResolutionResults
{
    public PackageManagerResolutionResults(IEnumerable<DependencyResolutionResult> dependencyResolutionResult = null,
                                           ContainerResolutionResult containerResolutionResult = null,
                                           bool hadNothingToDo = false)
    {
        DependencyResolutionResult = dependencyResolutionResult;
        ContainerResolutionResult = containerResolutionResult;
        HadNothingToDo = hadNothingToDo;
    }

    public bool HadNothingToDo { get; }
    public IEnumerable<DependencyResolutionResult> DependencyResolutionResult { get; }
    public ContainerResolutionResult ContainerResolutionResult { get; }
}
