/*
 * Builds command-line strings for Maven. BuildArgs fills a dependency:tree template chosen by the
 * configuration's cloud flag. The two native API builders compose maven-resolver commands from p=,
 * l= and o= arguments. Manifest and settings paths go through PathUtil.SanitizeFilePath with the
 * operating system provider, while the local repository and output paths are inserted as given.
 */
using System;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;

namespace Peldera.SourceResolver.Maven.CommandGenerator;

internal sealed class MavenCommandGenerator : IMavenCommandGenerator
{
    /// <summary>
    /// The cloud variant names plugin version 3.6.1 explicitly and adds -Dverbose, while the
    /// on-prem variant leaves the plugin version unspecified.
    /// </summary>
    private const string MavenDependencyTreeCommandFormatCloud =
        "mvn dependency:3.6.1:tree {0} -Dverbose -DoutputType=text -DoutputFile={1} {2}";

    private const string MavenDependencyTreeCommandFormatOnPrem =
        "mvn dependency:tree {0} -DoutputType=text -DoutputFile={1} {2}";

    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly ISourceResolverConfiguration _configuration;

    public MavenCommandGenerator(IOperatingSystemProvider operatingSystemProvider,
        ISourceResolverConfiguration configuration)
    {
        _operatingSystemProvider = operatingSystemProvider;
        _configuration = configuration;
    }

    public string BuildArgs(string configFilePath, string additionalArguments)
    {
        // Example: on-prem, with a null settings path and empty extra arguments, this gives mvn
        // dependency:tree  -DoutputType=text -DoutputFile="dependency_tree.txt", with a doubled
        // inner space. The output file is always this quoted relative name.
        var command = string.Format(
            _configuration.IsCloud
                ? MavenDependencyTreeCommandFormatCloud
                : MavenDependencyTreeCommandFormatOnPrem,
            configFilePath == null ? string.Empty : $"-s {PathUtil.SanitizeFilePath(_operatingSystemProvider, configFilePath)}",
            $"\"{Constants.MavenDependencyTreeOutputFile}\"",
            additionalArguments);
        // Trim drops the trailing space left when additionalArguments is empty, but doubled inner
        // spaces remain.
        return command.Trim();
    }
    
    public string BuildResolveDependenciesNativeApiArgs(string relativeFilePath, string localRepositoryFolder, string outputFilePath, bool ignorePrivateRepos)
    {
        var sanitizedFilePath = PathUtil.SanitizeFilePath(_operatingSystemProvider, relativeFilePath);
        var arguments = "maven-resolver dependencies " +
               $"p={sanitizedFilePath} " +
               $"l={localRepositoryFolder} " +
               $"o={outputFilePath}";

        // use-default-repo is appended only when ignorePrivateRepos is true, and the repositories
        // command never takes it.
        if (ignorePrivateRepos)
        {
            arguments += " use-default-repo";
        }

        return arguments;
    }

    public string BuildResolveRepositoriesNativeApiArgs(string relativeFilePath, string localRepositoryFolder,
        string outputFilePath)
    {
        var sanitizedFilePath = PathUtil.SanitizeFilePath(_operatingSystemProvider, relativeFilePath);
        return "maven-resolver repositories " +
               $"p={sanitizedFilePath} " +
               $"l={localRepositoryFolder} " +
               $"o={outputFilePath}";
    }
}
