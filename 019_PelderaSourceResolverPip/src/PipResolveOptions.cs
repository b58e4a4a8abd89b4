/*
 * Resolve options for pip scans. They set the Python dependency type and the resolver name, which
 * defaults to the requirements resolver's registration key. They also carry a skip flag and the
 * Python version priority list, which defaults to V3 then V2.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Pip;

internal sealed class PipResolveOptions : ResolveOptions
{
    public bool FileShouldNotBeResolved { get; set; }

    public static readonly PythonVersion DefaultPythonVersion = PythonVersion.V3;
    public static readonly PythonVersion FallbackPythonVersion = PythonVersion.V2;

    /// <summary>
    /// A shared read-only instance; a caller wanting a different order assigns a new sequence to
    /// VersionsByPriority instead of changing this one.
    /// </summary>
    public static readonly IEnumerable<PythonVersion> DefaultVersionsByPriority =
        new ReadOnlyCollection<PythonVersion>(new[] { DefaultPythonVersion, FallbackPythonVersion });

    public IEnumerable<PythonVersion> VersionsByPriority { get; set; } = DefaultVersionsByPriority;

    public PipResolveOptions(string dependencyResolver = "PipRequirementsDependencyResolver", bool fileShouldNotBeResolved = false) :
        base(DependencyType.PYTHON, dependencyResolver)
    {
        FileShouldNotBeResolved = fileShouldNotBeResolved;
    }
}
