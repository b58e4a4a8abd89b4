/*
 * A MediatR request that asks a handler to resolve Maven dependencies in a working directory and
 * answer with dependency resolution results. The manifest file is always set to pom.xml and is not
 * taken from the caller.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using MediatR;

namespace Peldera.SourceResolver.PackageManagersDomain.CrossPMCommunication;

public sealed class NativeMavenApiRequest: IRequest<IEnumerable<DependencyResolutionResult>>
{
    public string WorkingDirectory { get; }
    public string ManifestFile { get; }
    public ResolvingModuleType ResolvingModuleType { get; }

    public NativeMavenApiRequest(string workingDirectory, ResolvingModuleType resolvingModuleType)
    {
        WorkingDirectory = workingDirectory;
        ManifestFile = "pom.xml";
        ResolvingModuleType = resolvingModuleType;
    }
}
