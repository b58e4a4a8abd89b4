/*
 * Collects resolved dependencies for one package manager file into a node graph held by an
 * injected node manager, then turns that graph into a result object. Callers reset, set the file,
 * module type, status and message, add nodes and child links, and mark direct ones before calling
 * one of the two End methods; the metadata stays in fields until the next reset. The new-tree path
 * links root nodes into a shared graph of DependencyPath objects, strips cycles by rewriting each
 * root's tree through JSON, and keeps only reachable nodes. The old-tree path flattens reachable
 * nodes into records that list their child ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

public sealed class DependencyResolutionService : IDependencyResolutionService
{
    private readonly IDependencyNodeManager _dependencyNodeManager;
    private readonly IExtendedLogger _logger;
    /// <summary>
    /// File, message, status and module type are copied onto every result built by either End
    /// method and are cleared only by InitProperties, so they carry over between End calls until a
    /// reset.
    /// </summary>
    private string _packageManagerFile;
    private string _message;

    private DependencyResolverStatus _dependencyResolverStatus;
    private ResolvingModuleType _resolvingModuleType;

    public DependencyResolutionService(IDependencyNodeManager dependencyNodeManager, IExtendedLogger logger)
    {
        _dependencyNodeManager = dependencyNodeManager;
        _logger = logger;

        // InitProperties also clears the node manager, so a new service starts with an empty graph
        // and status ShouldNotBeResolved.
        InitProperties();
    }

    public void ResetDependencyResolution()
    {
        // Both the graph and the metadata fields go back to their initial values, so one instance
        // can be reused for another file.
        _dependencyNodeManager.CleanData();
        InitProperties();
    }

    /// <summary>
    /// Direct flags drive both End methods: if the predicate marks nothing direct, they return
    /// results without dependencies.
    /// </summary>
    public void MarkDependenciesAsDirect(System.Func<ResolvedDependency, bool> isDirectDependency)
    {
        _dependencyNodeManager.MarkDependenciesAsDirect(isDirectDependency);
    }

    public bool HasDependencies()
    {
        return _dependencyNodeManager.ContainsAnyDependency();
    }

    public Guid AddDependency(ResolvedDependencyV2 dependency)
    {
        return _dependencyNodeManager.AddNode(dependency);
    }

    public void AddPotentialPrivatePackage(IEnumerable<Package> potentialPrivateProd = null,
        IEnumerable<Package> potentialPrivateDev = null)
    {
        // Null lists become empty so the loops below run zero times; production packages are
        // processed before development ones.
        potentialPrivateProd ??= new List<Package>();
        potentialPrivateDev ??= new List<Package>();
            
        CollectPrivateDependencies(potentialPrivateProd, false);
        CollectPrivateDependencies(potentialPrivateDev, true);
    }

    private void CollectPrivateDependencies(IEnumerable<Package> potentialPrivatePackages, bool isDev)
    {
        foreach (var potentialPrivatePackage in potentialPrivatePackages)
        {
            // A package the node manager already reports for this name with these flags is left as
            // it is.
            if (_dependencyNodeManager.ContainsDependency(potentialPrivatePackage.Name, true, isDev))
            {
                continue;
            }
                
            // Packages with a blank version are logged and dropped; nodes are matched elsewhere in
            // this class by name and version.
            if (string.IsNullOrWhiteSpace(potentialPrivatePackage.Version))
            {
                _logger.Info(
                    $"Potential private package {potentialPrivatePackage.Name} will not be added due to empty version.");
                continue;
            }

            // The node takes the module type set before this call, so SetResolvingModuleType must
            // come first for it to be recorded.
            var dependency = new ResolvedDependencyV2(new Guid(), potentialPrivatePackage.Name,
                potentialPrivatePackage.Version, true, isDev, _resolvingModuleType, false, false, null, null, null,
                true, false);
            AddDependency(dependency);
            _logger.Info($"Adding package {dependency.Id} as potential private");
        }
    }

    public void AddChildDependency(ResolvedDependencyV2 parentDependency, ResolvedDependencyV2 childDependency)
    {
        _dependencyNodeManager.AddChildDependency(parentDependency, childDependency);
    }

    public bool ContainEquivalentOfDependency(ResolvedDependencyV2 dependency)
    {
        return _dependencyNodeManager.ContainEquivalentOfDependency(dependency);
    }

    public DependencyResolverStatus GetDependencyResolverStatus()
    {
        return _dependencyResolverStatus;
    }

    public void SetPackageManagerFile(string packageManagerFile)
    {
        _packageManagerFile = packageManagerFile;
    }

    public void SetResolvingModuleType(ResolvingModuleType resolvingModuleType)
    {
        _resolvingModuleType = resolvingModuleType;
    }

    public void SetDependencyResolverStatus(DependencyResolverStatus dependencyResolverStatus)
    {
        _dependencyResolverStatus = dependencyResolverStatus;
    }

    public void SetMessage(string message)
    {
        _message = message;
    }

    public DependencyResolutionResult EndDependencyResolution(IEnumerable<ResolvedDependencyId> dependencies = null,
        IEnumerable<ResolvedDependencyId> devDependencies = null)
    {
        // Whatever filters are passed, a graph with no direct node yields a result with null
        // dependencies and null paths that still carries the metadata.
        if (!_dependencyNodeManager.ContainsAnyDirectDependency())
        {
            return new DependencyResolutionResultV2(null, null)
            {
                PackageManagerFile = _packageManagerFile,
                ResolvingModuleType = _resolvingModuleType,
                DependencyResolverStatus = _dependencyResolverStatus,
                Message = _message
            };
        }

        // Path building and filtering read the same dictionary, and filtering may set
        // IsDevelopment on its nodes.
        var clonedDictionary = _dependencyNodeManager.GetClonedDependencies();
        // With filter lists given, roots are matched by name and version instead of by the direct
        // flag.
        var paths = BuildDependenciesPath(clonedDictionary, dependencies, devDependencies);
            
        return new DependencyResolutionResultV2(
            GetFilteredDependencies(clonedDictionary, paths.NonOrphanedDependencies, dependencies, devDependencies)
                .Select(p => p.ResolvedDependency), paths.DirectPaths)
        {
            PackageManagerFile = _packageManagerFile,
            ResolvingModuleType = _resolvingModuleType,
            DependencyResolverStatus = _dependencyResolverStatus,
            Message = _message
        };
    }
        
    public DependencyResolutionResult EndDependencyResolutionOldTree(
        IEnumerable<ResolvedDependencyId> dependencies = null, IEnumerable<ResolvedDependencyId> devDependencies = null)
    {
        if (_dependencyNodeManager.ContainsAnyDirectDependency())
        {
            return new DependencyResolutionResultV1(ResolvedDependenciesOldTree(dependencies, devDependencies))
            {
                PackageManagerFile = _packageManagerFile,
                ResolvingModuleType = _resolvingModuleType,
                DependencyResolverStatus = _dependencyResolverStatus,
                Message = _message
            };
        }
      
        // No dependency list here, only the metadata fields.
        return new DependencyResolutionResultV1()
        {
            PackageManagerFile = _packageManagerFile,
            ResolvingModuleType = _resolvingModuleType,
            DependencyResolverStatus = _dependencyResolverStatus,
            Message = _message
        };
    }

    private void InitProperties()
    {
        _dependencyResolverStatus = DependencyResolverStatus.ShouldNotBeResolved;
        _resolvingModuleType = ResolvingModuleType.Unknown;
        _packageManagerFile = string.Empty;
        _dependencyNodeManager.CleanData();
        _message = string.Empty;
    }

    /// <summary>
    /// Without either filter list, roots are the nodes flagged direct. Otherwise roots are the
    /// nodes whose name and version match an entry of either list, dev matches first, and a node
    /// matching both lists appears twice. The query is lazy, so it runs again on each enumeration.
    /// </summary>
    private static IEnumerable<DependencyNode> GetRootDependencies(IEnumerable<DependencyNode> dependencyNodes,
        IEnumerable<ResolvedDependencyId> dependencies, IEnumerable<ResolvedDependencyId> devDependencies)
    {
        if (dependencies == null && devDependencies == null)
        {
            return dependencyNodes.Where(depNode => depNode.ResolvedDependency.IsDirect);
        }

        IEnumerable<DependencyNode> rootPaths = new List<DependencyNode>();

        if (devDependencies != null)
        {
            rootPaths = rootPaths.Concat(
                dependencyNodes.Where(depNode => devDependencies.Any(resolvedDependencyId =>
                    SameNameAndVersion(depNode, resolvedDependencyId))));
        }

        if (dependencies != null)
        {
            rootPaths = rootPaths.Concat(
                dependencyNodes.Where(depNode => dependencies.Any(resolvedDependencyId =>
                    SameNameAndVersion(depNode, resolvedDependencyId))));
        }

        return rootPaths;
    }

    /// <summary>
    /// Result pair of BuildDependenciesPath: cycle-free trees keyed by root node id, and every id
    /// reached from any root.
    /// </summary>
    private struct PathElements
    {
        public IDictionary<Guid, DependencyPath> DirectPaths { get; init; }
        public ICollection<Guid> NonOrphanedDependencies { get; init; }
    }
        
    private static PathElements BuildDependenciesPath(IDictionary<Guid, DependencyNode> nodes,
        IEnumerable<ResolvedDependencyId> dependencies, IEnumerable<ResolvedDependencyId> devDependencies)
    {
        var enumerable = GetRootDependencies(nodes.Values, dependencies, devDependencies);
        // Materialising once keeps the lazy root query from being evaluated again while the loop
        // runs.
        var rootDependencies = enumerable as DependencyNode[] ?? enumerable.ToArray();
        var directPaths = new Dictionary<Guid, DependencyPath>(rootDependencies.Length);
        // allPaths is shared across roots, so a node reached from two roots is expanded once and
        // both trees link the same DependencyPath object.
        var allPaths = new Dictionary<Guid, DependencyPath>(nodes.Count);

        foreach (var rootDependency in rootDependencies)
        {
            var path = BuildDependencyPath(nodes, allPaths, rootDependency);
            // The shared graph may hold cycles; RemoveCycles returns a new object whose Children
            // maps the root id to an acyclic copy of its tree, which is why Children is what gets
            // merged.
            var result = RemoveCycles(rootDependency.ResolvedDependency.Id.NodeId, path);

            if (result?.Children != null)
            {
                directPaths.AddRange(result.Children);
            }
        }

        // Keys include child ids that have no node in the dictionary, because AddNodesToStack
        // registers ids before they are looked up; GetFilteredDependencies skips those.
        var nonOrphanedDependencies = allPaths.Keys;
        return new PathElements { NonOrphanedDependencies = nonOrphanedDependencies, DirectPaths = directPaths };
    }

    /// <summary>
    /// Writes a possibly cyclic tree as JSON text through a depth-first walk and deserializes it,
    /// so each branch stops where a child already on the current path would repeat. The text is an
    /// outer object holding key mapped to its tree.
    /// </summary>
    private static DependencyPath RemoveCycles(Guid key, DependencyPath original)
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        // Each entry carries its depth so the writer knows how many objects to close when the walk
        // jumps back up.
        var nodesToVisit = new Stack<(Guid GUID, DependencyPath DependencyPath, int DepthLevel)>();
        var traversedPath = new Stack<Guid>();

        nodesToVisit.Push((key, original, 1));
        streamWriter.Write("{");
        var lastLevel = 0;

        while (nodesToVisit.Count > 0)
        {
            var result = nodesToVisit.Pop();
            var currentLevel = result.DepthLevel;
            var (guid, dependencyPath, depthLevel) = result;
            // Example: after writing a node at depth 3, popping a sibling of its parent at depth 2
            // gives backtrack 1, so the loop runs twice, closing the depth-3 and depth-2 objects
            // and popping both ids. A sibling at the same depth gives 0 and closes one object; a
            // child one level deeper gives -1 and closes none.
            var backtrack = lastLevel - currentLevel;
            for (var i = 0; i <= backtrack; i++)
            {
                traversedPath.Pop();
                streamWriter.Write("},");
            }

            // traversedPath mirrors the open JSON objects, that is the ancestors of the node being
            // written plus the node itself.
            traversedPath.Push(guid);
            lastLevel = currentLevel;
            streamWriter.Write($"\"{guid}\": {{");

            foreach (var (guidChild, child) in dependencyPath.Children)
            {
                // Children already on the current path, and children without children, are written
                // inline as empty objects and not pushed; this is what cuts cycles. A node reached
                // again through a different branch is expanded there too, so shared subtrees are
                // repeated in the output.
                if (traversedPath.Contains(guidChild) || !child.Children.Any())
                {
                    streamWriter.Write($"\"{guidChild}\": {{}},");
                    continue;
                }

                var childDepthLevel = depthLevel + 1;
                nodesToVisit.Push((guidChild, child, childDepthLevel));
            }
        }

        // Closes the objects still open after the last node; the final brace then closes the outer
        // object.
        for (; lastLevel != 0; lastLevel--)
        {
            streamWriter.Write("},");
        }

        streamWriter.Write("}");

        streamWriter.FlushAsync();
            
        // Rewinds so the reader parses from the start of the written text.
        memoryStream.Seek(0, SeekOrigin.Begin);
            
        using var streamReader = new StreamReader(memoryStream);
        using var jsonTextReader = new JsonTextReader(streamReader);
        
        var jsonSerializer = new JsonSerializer();
        return jsonSerializer.Deserialize<DependencyPath>(jsonTextReader);
    }

    /// <summary>
    /// Old-tree counterpart of BuildDependenciesPath: returns only the set of ids reachable from
    /// the roots, with no path structure.
    /// </summary>
    private static IEnumerable<Guid> BuildFlatPath(IDictionary<Guid, DependencyNode> dependencyNodes,
        IEnumerable<ResolvedDependencyId> dependencies, IEnumerable<ResolvedDependencyId> devDependencies)
    {
        var nonOrphanedDependencies = new HashSet<Guid>();

        foreach (var rootDependency in GetRootDependencies(dependencyNodes.Values, dependencies, devDependencies))
        {
            CrossPath(dependencyNodes, nonOrphanedDependencies, rootDependency);
        }

        return nonOrphanedDependencies;
    }

    private static void CrossPath(IDictionary<Guid, DependencyNode> dependencyNodes,
        ISet<Guid> nonOrphanedDependencies, DependencyNode firstNode)
    {
        // Add returns false for a node already reached from an earlier root, so its subtree is not
        // walked again.
        if (!nonOrphanedDependencies.Add(firstNode.ResolvedDependency.Id.NodeId))
        {
            return;
        }

        var nodesToVisit = new Stack<Guid>();
        AddToStack(firstNode.Children);

        if (nodesToVisit.IsNullOrEmpty())
        {
            return;
        }

        do
        {
            var childNode = nodesToVisit.Pop();
            dependencyNodes.TryGetValue(childNode, out var node);

            // Child ids with no node in the dictionary are neither recorded nor expanded, and an
            // id already in the set is not expanded again, which also ends walks around cycles.
            if (node != null && nonOrphanedDependencies.Add(childNode))
            {
                AddToStack(node.Children);
            }
        } while (nodesToVisit.Count > 0);

        return;

        void AddToStack(IEnumerable<Guid> children)
        {
            foreach (var child in children)
            {
                nodesToVisit.Push(child);
            }
        }
    }


    /// <summary>
    /// Builds a DependencyPath for currentNode without recursion, linking children to
    /// DependencyPath objects held in allPaths. Each id gets one object, so links to ids seen
    /// before, including back links, can make the result a graph with cycles.
    /// </summary>
    private static DependencyPath BuildDependencyPath(IDictionary<Guid, DependencyNode> dependencyNodes,
        IDictionary<Guid, DependencyPath> allPaths, DependencyNode currentNode)
    {
        // A root already reached from an earlier root reuses that object instead of being rebuilt.
        if (allPaths.TryGetValue(currentNode.ResolvedDependency.Id.NodeId, out var existingPath))
        {
            return existingPath;
        }

        var dependencyPath = new DependencyPath();
        allPaths.Add(currentNode.ResolvedDependency.Id.NodeId, dependencyPath);
        var nodesToVisit = new Stack<(Guid NodeId, DependencyPath Path)>();

        AddNodesToStack(nodesToVisit, allPaths, dependencyPath, currentNode.Children);

        if (nodesToVisit.IsNullOrEmpty())
        {
            return dependencyPath;
        }

        do
        {
            var (guid, path) = nodesToVisit.Pop();
            dependencyNodes.TryGetValue(guid, out var node);

            // Ids without a node keep their empty DependencyPath and are not expanded.
            if (node == null)
            {
                continue;
            }

            AddNodesToStack(nodesToVisit, allPaths, path, node.Children);
        } while (nodesToVisit.Count > 0);

        return dependencyPath;
    }

    /// <summary>
    /// A known child id is linked to its existing object and not visited again; a new id gets an
    /// object that is registered in allPaths before being pushed, so each id is expanded at most
    /// once across all roots.
    /// </summary>
    private static void AddNodesToStack(Stack<(Guid NodeId, DependencyPath Path)> nodesToVisit,
        IDictionary<Guid, DependencyPath> allPaths, DependencyPath currentPath, IEnumerable<Guid> children)
    {
        foreach (var childNode in children)
        {
            if (allPaths.TryGetValue(childNode, out var child))
            {
                currentPath.Children.Add(childNode, child);

                continue;
            }

            var newChildPath = new DependencyPath();

            allPaths.Add(childNode, newChildPath);
            currentPath.Children.Add(childNode, newChildPath);
            nodesToVisit.Push((childNode, newChildPath));
        }
    }

    /// <summary>
    /// Turns every reachable node that passes the filters into a ResolvedDependencyV1 whose
    /// Children lists the Ids of its child nodes; child ids without a node are left out.
    /// </summary>
    private IEnumerable<ResolvedDependencyV1> ResolvedDependenciesOldTree(IEnumerable<ResolvedDependencyId> dependencies,
        IEnumerable<ResolvedDependencyId> devDependencies)
    {
        var resolvedDependencies = new List<ResolvedDependencyV1>();
        var clonedDictionary = _dependencyNodeManager.GetClonedDependencies();
        var nonOrphanedDependencies = BuildFlatPath(clonedDictionary, dependencies, devDependencies);

        foreach (var dependencyNode in GetFilteredDependencies(clonedDictionary, nonOrphanedDependencies, dependencies,
                     devDependencies))
        {
            var children = new List<ResolvedDependencyId>();

            foreach (var childNode in dependencyNode.Children)
            {
                if (clonedDictionary.TryGetValue(childNode, out var node))
                {
                    children.Add(node.ResolvedDependency.Id);
                }
            }

            resolvedDependencies.Add(CreateResolvedDependencyV1(dependencyNode.ResolvedDependency, children));
        }

        return resolvedDependencies;
    }

    /// <summary>
    /// Without filters returns every reachable node. With filters it returns dev matches first,
    /// each with IsDevelopment set true, then production matches; a node in both lists is returned
    /// twice, and nodes matching neither list are dropped.
    /// </summary>
    private static IEnumerable<DependencyNode> GetFilteredDependencies(IDictionary<Guid, DependencyNode> nodes,
        IEnumerable<Guid> nonOrphanedDependencies, IEnumerable<ResolvedDependencyId> dependencies,
        IEnumerable<ResolvedDependencyId> devDependencies)
    {
        // Ids that are not keys in nodes are skipped.
        var dependencyNodes = nonOrphanedDependencies.Where(nodes.ContainsKey)
            .Select(nonOrphanedDependency => nodes[nonOrphanedDependency])
            .ToList();
        var notNullFiltered = new List<DependencyNode>();

        if (devDependencies != null)
        {
            foreach (var dependencyNode in dependencyNodes)
            {
                var devPackage = devDependencies.FirstOrDefault(resolvedDependencyId =>
                    SameNameAndVersion(dependencyNode, resolvedDependencyId));

                if (devPackage == null)
                {
                    continue;
                }

                // This writes onto the node taken from the dictionary passed in, so the flag shows
                // up in the returned ResolvedDependency objects.
                dependencyNode.ResolvedDependency.IsDevelopment = true;
                notNullFiltered.Add(dependencyNode);
            }
        }

        if (dependencies != null)
        {
            notNullFiltered.AddRange(dependencyNodes.Where(dependencyNode => dependencies.Any(
                resolvedDependencyId => SameNameAndVersion(dependencyNode, resolvedDependencyId))));
        }

        return devDependencies == null && dependencies == null ? dependencyNodes : notNullFiltered;
    }

    /// <summary>
    /// A ResolvedDependencyId is passed in here as a Package; only name and version are compared.
    /// </summary>
    private static bool SameNameAndVersion(DependencyNode depNode, Package resolvedDependencyId)
    {
        return (depNode.ResolvedDependency.Id.Name == resolvedDependencyId.Name) &&
               (depNode.ResolvedDependency.Id.Version == resolvedDependencyId.Version);
    }

    /// <summary>
    /// Copies the dependency's fields onto a V1 record together with the child ids the caller
    /// collected.
    /// </summary>
    private static ResolvedDependencyV1 CreateResolvedDependencyV1(ResolvedDependency resolvedDependency,
        List<ResolvedDependencyId> children)
    {
        return new ResolvedDependencyV1(resolvedDependency.Id, resolvedDependency.IsDirect,
            resolvedDependency.IsDevelopment,
            resolvedDependency.ResolvingModuleType, resolvedDependency.IsPluginDependency,
            resolvedDependency.IsTestDependency,
            resolvedDependency.AdditionalData, resolvedDependency.TargetFrameworks,
            resolvedDependency.PotentialPrivate,
            resolvedDependency.IsNpmVerified)
            {
                Children = children
            };
    }
}
