/*
 * Turns "parent child" graph text into resolved dependency records and hands them to a dependency
 * resolution service. Each line is parsed into keys of the form name@version with "+incompatible"
 * removed. A parent without a version marks its child as direct and gets no record of its own.
 * Records and their child lists are kept in two dictionaries under the same keys, so a module seen
 * many times maps to one record. Records and child links are passed on only after every line is
 * processed, each record before its children.
 */
using System.Linq;
using JetBrains.Annotations;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Microsoft.Extensions.Logging;

namespace Peldera.SourceResolver.GoModules.GraphParser;

[PublicAPI]
public sealed class GraphParserService : IGraphParserService
{
    private readonly IExtendedLogger _logger;

    public GraphParserService(IExtendedLogger logger)
    {
        _logger = logger;
    }

    public void ParseGraph(IDependencyResolutionService dependencyResolutionService, string graph)
    {
        var resolvedDependencies = new Dictionary<string, ResolvedDependencyV2>();
        var resolvedDependenciesChildren = new Dictionary<string, List<ResolvedDependencyV2>>();

        var graphLines = GetGraphLines(graph);

        ConvertGraphToResolveDependencies(graphLines, resolvedDependencies, resolvedDependenciesChildren);

        // Each record is added before its own child links, and a child's record may be added later
        // in the loop than the link that points to it.
        foreach (var (key, dependency) in resolvedDependencies)
        {
            dependencyResolutionService.AddDependency(dependency);

            if (resolvedDependenciesChildren.TryGetValue(key, out var children))
            {
                foreach (var child in children)
                {
                    dependencyResolutionService.AddChildDependency(dependency, child);
                }
            }
        }
    }
    
    private void ConvertGraphToResolveDependencies(
        IEnumerable<string> graphLines,
        Dictionary<string, ResolvedDependencyV2> resolvedDependencies,
        Dictionary<string, List<ResolvedDependencyV2>> resolvedDependenciesChildren)
    {
        foreach (var line in graphLines)
        {
            // RemoveEmptyEntries keeps repeated spaces from creating empty columns; lines with
            // fewer than two columns are logged and skipped.
            var lineItems = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (lineItems.Length < 2)
            {
                _logger.LogError("Failed to parse Go Modules graph line");
                continue;
            }

            var isDirect = !lineItems[0].Contains('@');

            var parentKey = GetElementAtOrDefault(lineItems, 0);
            var childKey = GetElementAtOrDefault(lineItems, 1);
            // Both keys drop "+incompatible", so a module gets the same key whether it is seen
            // as a parent or as a child.
            parentKey = CleanKey(parentKey);
            childKey = CleanKey(childKey);

            resolvedDependencies.TryGetValue(parentKey, out var parentDependency);
            resolvedDependencies.TryGetValue(childKey, out var childDependency);
            childDependency ??= CreateResolvedDependencyV2(childKey, isDirect);
            // Once direct, a record stays direct even if later lines reach it only through other
            // modules.
            childDependency.IsDirect = childDependency.IsDirect || isDirect;

            // Edges from the main module are not stored as parent-child links.
            if (!isDirect)
            {
                parentDependency ??= CreateResolvedDependencyV2(parentKey);
                var childId = new ChildDependencyId(childDependency.Id.Name, childDependency.Id.Version);
                // A repeated edge is skipped when Children.Contains reports the same id, so the
                // side dictionary's child list gets no second entry for it.
                if (!parentDependency.Children.Contains(childId))
                {
                    parentDependency.Children.Add(childId);

                    // A newly created list is stored with TryAdd; an existing list is changed in
                    // place and needs no store.
                    if (!resolvedDependenciesChildren.TryGetValue(parentKey, out var parentChildren))
                    {
                        parentChildren = new List<ResolvedDependencyV2>();
                    }
                    parentChildren.Add(childDependency);
                    resolvedDependenciesChildren.TryAdd(parentKey, parentChildren);
                }

                // TryAdd keeps the first record stored under a key. The record found earlier by
                // TryGetValue is that same record, so later lines update it rather than replace
                // it.
                UpdateValues(parentKey, parentDependency, resolvedDependencies, resolvedDependenciesChildren);
            }

            UpdateValues(childKey, childDependency, resolvedDependencies, resolvedDependenciesChildren);
        }
    }
    
    private static string CleanKey(string key)
    {
        return key
            .Replace("+incompatible", "")
            .Trim();
    }
    
    private static void UpdateValues(string key, ResolvedDependencyV2 value,
        Dictionary<string, ResolvedDependencyV2> resolvedDependencies,
        Dictionary<string, List<ResolvedDependencyV2>> resolvedDependenciesChildren)
    {
        resolvedDependencies.TryAdd(key, value);
        // Every stored record also gets an empty child list if it has none, so lookups in
        // ParseGraph find leaves too.
        resolvedDependenciesChildren.TryAdd(key, []);
    }
    
    private static IEnumerable<string> GetGraphLines(string graph)
    {
        // Accepts both Windows and Unix line endings and drops blank lines.
        return graph.Split(["\r\n", "\n", Environment.NewLine], StringSplitOptions.RemoveEmptyEntries);
    }
    
    private static ResolvedDependencyV2 CreateResolvedDependencyV2(string dependencyKey, bool isDirect = false)
    {
        // Splits the key at @, so a key with no @ gives an empty version; each new record gets a
        // fresh Guid.
        var packageIdentification = dependencyKey.Split("@", StringSplitOptions.RemoveEmptyEntries);
        var packageName = GetElementAtOrDefault(packageIdentification, 0);
        var packageVersion = GetElementAtOrDefault(packageIdentification, 1);

        return new ResolvedDependencyV2(
            id: Guid.NewGuid(),
            name: packageName,
            version: packageVersion,
            isDirect: isDirect,
            false,
            ResolvingModuleType.GoModules);
    }
    
    private static string GetElementAtOrDefault(IEnumerable<string> array, int index)
    {
        // A missing position gives an empty string, and a present one is trimmed.
        return array.ElementAtOrDefault(index)?.Trim() ?? string.Empty;
    }
}
