/*
 * Turns a text graph of quoted node lines of the form `id [label="name\nversion"]` and edge lines
 * of the form `a -> b` into resolved pip dependencies. Two regexes pull nodes and edges into maps
 * keyed by lowercased id. Parse then creates one dependency per node, attaches its known children,
 * and registers it with the resolution service. A second pass registers each edge as a
 * parent-child link between the dependencies already created. A node counts as direct when it is
 * in the given direct set or when no edge points to it.
 */
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Pip.Parsers;

public sealed class PipOutputGraphParser : IPipOutputGraphParser
{
    /// <summary>
    /// Ids may be wrapped in any number of double quotes and cannot contain quotes or whitespace;
    /// the arrow needs whitespace on both sides, so `a-&gt;b` is not matched.
    /// </summary>
    private const string MatchEdgesRegex = "\"*(?<source>[^\"\\s]+)\"*\\s+->\\s+\"*(?<target>[^\"\\s]+)\"*"; // source -> target;
    /// <summary>
    /// A node line needs whitespace before its id, and its label must be a name, a literal
    /// backslash-n, then a version, neither containing whitespace; e.g. `  "flask"
    /// [label="Flask\n2.0.1"]` gives package flask, name Flask, version 2.0.1.
    /// </summary>
    private const string MatchNodesRegex = "\\s+\"*(?<package>[^\\\"\\s]+)\"*\\s+\\[label=\"(?<name>\\S+)\\\\n(?<version>\\S+)\"\\]"; // source [label="name\nversion"];

    private readonly IExtendedLogger _logger;

    public PipOutputGraphParser(IExtendedLogger logger)
    {
        _logger = logger;
    }

    public void Parse(IDependencyResolutionService dependencyResolutionService, ISet<string> directDependencies, string outputGraph)
    {
        // This changes the caller's set: a node whose id is "pip" is then marked direct even when
        // some edge points to it.
        directDependencies.Add("pip");

        // Nodes are collected before edges are walked, so every child id can be looked up by its
        // lowercased node id.
        var nodes = GetNodes(outputGraph);
        var (edges, childDependencies) = GetEdges(outputGraph);

        var resolvedDependencies = new Dictionary<string, ResolvedDependencyV2>();
        foreach (var (key, (name, version)) in nodes)
        {
            // Example: with only the edge `"flask" -> "jinja2"` and an empty direct set, flask is
            // direct because no edge targets it, while jinja2 is not.
            var resolvedDependency = CreateResolvedDependency(name, version, directDependencies.Contains(key) || !childDependencies.Contains(key));
            if (!resolvedDependencies.TryAdd(key, resolvedDependency))
            {
                continue;
            }

            //resolving direct dependency's children
            if (edges.TryGetValue(key, out var depsNames))
            {
                foreach (var childDependencyName in depsNames)
                {
                    // Edge targets without a matching node line are logged and left out of
                    // Children, but the parent dependency is still added.
                    if (nodes.TryGetValue(childDependencyName, out var child))
                    {
                        var (childName, childVersion) = child;
                        resolvedDependency.Children.Add(new ChildDependencyId(childName, childVersion));
                    }
                    else
                    {
                        _logger.Warning($"Child dependency of ${key} not found. Child name: {childDependencyName}");
                    }
                }
            }

            dependencyResolutionService.AddDependency(resolvedDependency);
        }

        //resolving rest dependency's children
        foreach (var (parentName, childrenNames) in edges)
        {
            // This runs after every node has been added, so both ends of each edge are found among
            // the created dependencies whatever order the node lines came in; edges with an end
            // lacking a node line are logged and skipped.
            foreach (var childEdgeDependencyName in childrenNames)
            {
                if (!resolvedDependencies.TryGetValue(parentName, out var resolvedParentDependency))
                {
                    _logger.Warning($"Parent dependency not found. Parent name: {parentName}");
                    continue;
                }

                if (!resolvedDependencies.TryGetValue(childEdgeDependencyName, out var resolvedChildDependency))
                {
                    _logger.Warning($"Child dependency not found. Child name: {childEdgeDependencyName}");
                    continue;
                }

                dependencyResolutionService.AddChildDependency(resolvedParentDependency, resolvedChildDependency);
            }
        }
    }

    private static IDictionary<string, (string name, string version)> GetNodes(string input)
    {
        var result = new Dictionary<string, (string name, string version)>();
        // Keys are the lowercased quoted node ids, so they match the ids used by edges.
        // Versions are lowercased, names keep their case.
        foreach (Match match in Regex.Matches(input, MatchNodesRegex))
        {
            var name = match.Groups["name"].Value.Trim();
            // Add throws if two nodes share a lowercased id.
            result.Add(match.Groups["package"].Value.Trim().ToLower(), (name, match.Groups["version"].Value.Trim().ToLower()));
        }

        return result;
    }

    /// <summary>
    /// Returns a map from each lowercased source id to its distinct target ids, plus the set of
    /// every id that appears as a target, which Parse uses to tell roots from children; repeated
    /// edges collapse in the sets.
    /// </summary>
    private static (IDictionary<string, ISet<string>> edges, ISet<string> childDependencyNames) GetEdges(string input)
    {
        var result = new Dictionary<string, ISet<string>>();
        var childDependencies = new HashSet<string>();
        foreach (Match match in Regex.Matches(input, MatchEdgesRegex))
        {
            var source = match.Groups["source"].Value.Trim().ToLower();
            var target = match.Groups["target"].Value.Trim().ToLower();
            childDependencies.Add(target);
            if (result.TryGetValue(source, out var targets))
            {
                targets.Add(target);
            }
            else
            {
                result.Add(source, new HashSet<string> { target });
            }
        }

        return (result, childDependencies);
    }

    /// <summary>
    /// Each call makes a new random Guid, so the same name and version parsed twice get different
    /// ids.
    /// </summary>
    private static ResolvedDependencyV2 CreateResolvedDependency(string name, string version, bool isDirect)
    {
        return new ResolvedDependencyV2(Guid.NewGuid(), name, version, isDirect, false, ResolvingModuleType.Pip);
    }
}
