/*
 * Turns every file in a report folder into a dependency graph and pushes it into an
 * IDependencyResolutionService. Each file is deserialized with XmlSerializer. For each non-evicted
 * module revision, its callers become parent nodes and the revision becomes a child node; nodes
 * live in two dictionaries keyed by "organisation:name:revision" and shared across all files, so a
 * module seen in several reports is one node. A caller equal to the report's own project marks the
 * revision as direct instead of adding a parent. Only after every file is read are the nodes and
 * parent-child links sent to the service, and any error is logged and rethrown.
 */
using System.IO.Abstractions;
using System.Xml.Serialization;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Ivy.Parser;

public sealed class IvyReportFileParser : IIvyReportFileParser
{
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;

    public IvyReportFileParser(IExtendedLogger logger, IFileSystem fileSystem)
    {
        _logger = logger;
        _fileSystem = fileSystem;
    }

    public void ResolveReportFile(IDependencyResolutionService dependencyResolutionService, string ivyReportFilesDir)
    {
        try
        {
            // Shared across all report files, so the same module key from several reports merges
            // into one node.
            var resolvedDependencies = new Dictionary<string, ResolvedDependencyV2>();
            var ivyReportFiles = _fileSystem.Directory.GetFiles(ivyReportFilesDir);
            // Maps a node's key to the keys of its children; a list is created whenever a node is
            // created.
            var children = new Dictionary<string, List<string>>();
            foreach (var ivyReportFile in ivyReportFiles)
            {
                using var fileStream = _fileSystem.FileStream.New(ivyReportFile, FileMode.Open);
                var serializer = new XmlSerializer(typeof(IvyReportFile));
                // A result that is null or not an IvyReportFile is logged and skipped; malformed
                // XML instead makes Deserialize throw, which aborts the whole call through the
                // catch below.
                if (serializer.Deserialize(fileStream) is not IvyReportFile result)
                {
                    _logger.Warning("Could not parse dependencies from file: " + ivyReportFile);
                    continue;
                }

                // The ! operators only silence nullability warnings; a missing info element throws
                // NullReferenceException, which is logged and rethrown.
                var projectOrganisation = result.Info.Organisation!;
                var projectName = result.Info.Module!;
                var projectRevision = result.Info.Revision!;
                // A report with no module elements adds nothing, but a missing dependencies
                // element throws.
                foreach (var moduleIvyReport in result.Dependencies!.Modules.EmptyIfNull())
                {
                    ResolveDependency(resolvedDependencies, children, moduleIvyReport, projectOrganisation,
                        projectRevision, projectName);
                }
            }

            // Every key in a children list came from ProcessDependency, which also stored it in
            // resolvedDependencies, so the indexer below always finds it; links follow dictionary
            // order, so a child link can be sent before that child's own AddDependency.
            foreach (var (highLevelNodeKey, highLevelNodeValue) in resolvedDependencies)
            {
                dependencyResolutionService.AddDependency(highLevelNodeValue);
                if (children.TryGetValue(highLevelNodeKey, out var lowLevelDependencies))
                {
                    foreach (var lowLevelKeyNode in lowLevelDependencies)
                    {
                        dependencyResolutionService.AddChildDependency(highLevelNodeValue,
                            resolvedDependencies[lowLevelKeyNode]);
                    }
                }
            }
        }
        catch (Exception e)
        {
            _logger.Warning("Failed to resolve Ivy dependencies due to an unexpected error", e);
            throw;
        }
    }

    private static void ResolveDependency(
        IDictionary<string, ResolvedDependencyV2> resolvedDependencies,
        IDictionary<string, List<string>> children,
        ModuleIvyReport dependency,
        string projectOrganisation,
        string projectRevision,
        string projectName)
    {
        var organisation = dependency.Organisation!;
        var dependencyName = dependency.Name!;
        // Revisions and Callers are dereferenced without null checks, so a module without revision
        // elements, or a revision without callers, throws and fails the whole parse.
        foreach (var dependencyRevision in dependency.Revisions!)
        {
            var version = dependencyRevision.Name!;
            // Evicted revisions are skipped entirely and appear neither as nodes nor as children
            // of their callers.
            if (dependencyRevision.Evicted == null)
            {
                var isAlsoDirectDependency = false;
                var parents = new List<string>();
                // The child id keeps "org:name" and the version apart, unlike the
                // "org:name:version" dictionary key.
                var child = new ChildDependencyId(
                    GetDependencyName(organisation, dependencyName),
                    version);
                foreach (var parentDependency in dependencyRevision.Callers!)
                {
                    // A caller equal to the report's project, e.g. the project itself calling this
                    // revision, sets isAlsoDirectDependency and adds no parent node.
                    if (ParentIsProjectInfo(parentDependency, projectOrganisation, projectRevision, projectName))
                    {
                        isAlsoDirectDependency = true;
                        continue;
                    }

                    var parentName =
                        ProcessParentDependency(resolvedDependencies, children, parentDependency, child);
                    parents.Add(parentName);
                }

                // The revision's own node is made after its callers have been handled, so the loop
                // below can record its key under each parent.
                var key = ProcessDependency(resolvedDependencies, children, organisation, version, dependencyName,
                    isAlsoDirectDependency);
                foreach (var parent in parents)
                {
                    // children[parent] always exists here, because ProcessParentDependency and
                    // ProcessDependency each create a list whenever they create a node.
                    children[parent].Add(key);
                }

            }
        }
    }

    private static string ProcessParentDependency(
        IDictionary<string, ResolvedDependencyV2> resolvedDependencies,
        IDictionary<string, List<string>> children,
        CallerIvyReport dependency,
        ChildDependencyId child)
    {
        var name = dependency.Name!;
        var version = dependency.CallerRevision!;
        var organisation = dependency.Organisation!;

        var key = GetModuleKey(organisation, name, version);
        // GetNodeId returns the existing node's id or a fresh Guid; the fresh id is used only when
        // no node exists for the key.
        var nodeId = GetNodeId(resolvedDependencies, key);

        if (resolvedDependencies.TryGetValue(key, out var resolvedDependency))
        {
            resolvedDependency.Children.Add(child);
            return key;
        }

        // A node first seen only as a caller starts as non-direct; ProcessDependency can set
        // IsDirect later if the module also shows up as a direct revision.
        resolvedDependency = CreateResolvedDependency(nodeId, organisation, name, version, isDirect: false);
        resolvedDependencies.TryAdd(key, resolvedDependency);

        children.TryAdd(key, new List<string>());
        resolvedDependency.Children.Add(child);

        return key;
    }

    private static string ProcessDependency(
        IDictionary<string, ResolvedDependencyV2> resolvedDependencies,
        IDictionary<string, List<string>> children,
        string dependencyOrganisation,
        string dependencyVersion,
        string dependencyName,
        bool isDirect)
    {
        var key = GetModuleKey(dependencyOrganisation, dependencyName, dependencyVersion);
        var nodeId = GetNodeId(resolvedDependencies, key);

        if (resolvedDependencies.TryGetValue(key, out var resolvedDependency))
        {
            // OR-assignment means a node marked direct by any report stays direct.
            resolvedDependency.IsDirect |= isDirect;
            return key;
        }

        resolvedDependency =
            CreateResolvedDependency(nodeId, dependencyOrganisation, dependencyName, dependencyVersion, isDirect);

        resolvedDependencies.TryAdd(key, resolvedDependency);

        children.TryAdd(key, new List<string>());
        return key;
    }

    /// <summary>
    /// e.g. org "com.x", name "lib" and version "1.2" give "com.x:lib:1.2".
    /// </summary>
    private static string GetModuleKey(string org, string name, string ver) => $"{org}:{name}:{ver}";

    private static string GetDependencyName(string org, string name) => org + ':' + name;

    /// <summary>
    /// Every node is created with the isDevelopment flag set to false.
    /// </summary>
    private static ResolvedDependencyV2 CreateResolvedDependency(Guid nodeId, string org, string name, string ver,
        bool isDirect)
    {
        return CreateIvy(nodeId, org, name, ver, isDirect, false);
    }

    private static Guid GetNodeId(IDictionary<string, ResolvedDependencyV2> resolvedDependencies, string key)
    {
        resolvedDependencies.TryGetValue(key, out var existingDependency);
        return existingDependency?.Id.NodeId ?? Guid.NewGuid();
    }

    private static bool ParentIsProjectInfo(CallerIvyReport parentDependency, string projectOrganisation,
        string projectRevision, string projectName)
    {
        var name = parentDependency.Name!;
        var version = parentDependency.CallerRevision!;
        var organisation = parentDependency.Organisation!;
        // All three parts must match under ordinal, case-sensitive comparison.
        return projectName.Equals(name) && projectRevision.Equals(version) && projectOrganisation.Equals(organisation);
    }

    private static ResolvedDependencyV2 CreateIvy(
        Guid nodeId,
        string organization,
        string name,
        string version,
        bool isDirect,
        bool isDevelopment
    )
    {
        // The node's name is "organisation:name", the same form GetDependencyName builds; the
        // other arguments are fixed constants.
        return new ResolvedDependencyV2(
            nodeId,
            organization + ":" + name,
            version,
            isDirect,
            isDevelopment,
            ResolvingModuleType.Ivy,
            false,
            false,
            null,
            null,
            null,
            false,
            false
        );
    }
}
