/*
 * Turns a flat, indented dependency listing into a graph held by IDependencyResolutionService,
 * where each row carries its depth as Hierarchy. The rows are reversed so that every child is seen
 * before its parent. Rows waiting for a parent are grouped by depth in a dictionary, and a stack
 * records which depths are waiting. When a shallower row arrives, it adopts the group on top of
 * the stack, is registered together with those children, and then waits in its own depth's group.
 * Rows marked ShouldBeIgnored are not registered; their children are handed up a level instead.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.PackageManagersDomain.TextTreeParser
{
    public static class TextTreeDependencyResolver<TIn> where TIn : ITextTreeRow
    {
        /// <summary>
        /// Handles the simple flow of creating a tree out of a resolved dependency list 
        /// </summary>
        /// <param name="resolvedDependencies">The dependencies to construct the tree out of</param>
        /// <param name="dependencyResolutionService">The service the encapsulates the construction of the graph</param>
        public static void ResolveTreeDependencies(IEnumerable<TIn> resolvedDependencies, IDependencyResolutionService dependencyResolutionService)
        {
            // Example: rows A(0), B(1), C(2), D(1) become D, C, B, A. D and C are added as leaves,
            // B adopts C, and A adopts both D and B.
            resolvedDependencies = resolvedDependencies.Reverse();
            BuildDependencies(dependencyResolutionService, new Queue<TIn>(resolvedDependencies));
        }

        private static void BuildDependencies(IDependencyResolutionService dependencyResolutionService, Queue<TIn> flatDependencies)
        {
            var savedHierarchies = new Stack<int>();
            var childrenForHierarchy = new Dictionary<int, ISet<ResolvedDependencyV2>>();

            // An empty input returns here, before Min, which would throw on an empty sequence.
            if (!flatDependencies.Any()) return;

            // "Direct" means the shallowest depth present, not depth zero: if every row starts at
            // depth 1, the depth-1 rows are the direct ones.
            var minimalHierarchyDependency = flatDependencies.Select(x => x.Hierarchy).Min();

            while (flatDependencies.Any())
            {
                var currentDependency = flatDependencies.Dequeue();
                var currentHierarchy = currentDependency.Hierarchy;

                var isDirect = currentHierarchy == minimalHierarchyDependency;

                if (currentDependency.ShouldBeIgnored)
                {
                    PromoteChildren(isDirect, currentHierarchy, savedHierarchies, dependencyResolutionService,
                        childrenForHierarchy);
                    continue;
                }

                var currentResolvedDependency = currentDependency.ToResolvedDependencyV2(isDirect);

                if (HasChildren(currentHierarchy, savedHierarchies))
                {
                    AddChildren(savedHierarchies, currentResolvedDependency, dependencyResolutionService, childrenForHierarchy);
                }
                else
                {
                    // A row with no deeper group waiting is a leaf. Its Id is rebuilt with the
                    // service's generated Guid before the row is stored, so its parent later links
                    // to this same object carrying the generated Id.
                    var generatedGuid = dependencyResolutionService.AddDependency(currentResolvedDependency);

                    currentResolvedDependency.Id = new ResolvedDependencyId(generatedGuid,
                        currentResolvedDependency.Id.Name, currentResolvedDependency.Id.Version);
                }

                // Direct rows are not stored, because no shallower row will ever come to collect
                // them.
                if (!isDirect)
                {
                    StoreDependenciesByHierarchy(currentHierarchy, savedHierarchies, childrenForHierarchy,
                        new HashSet<ResolvedDependencyV2> { currentResolvedDependency });
                }
            }
        }

        private static bool HasChildren(int currentHierarchy, Stack<int> savedHierarchies)
        {
            // Only the top of the stack is checked. A deeper value there means those rows came
            // right after the current row in the original listing, so they are its children.
            return savedHierarchies.Any() && savedHierarchies.Peek() > currentHierarchy;
        }

        private static ISet<ResolvedDependencyV2> GetChildren(int hierarchyKey,
            IDictionary<int, ISet<ResolvedDependencyV2>> childrenForHierarchy)
        {
            return childrenForHierarchy.TryGetValue(hierarchyKey, out var children)
                ? children
                : new HashSet<ResolvedDependencyV2>();
        }

        private static void AddChildren(Stack<int> savedHierarchies,
            ResolvedDependencyV2 currentResolvedDependency, IDependencyResolutionService dependencyResolutionService,
            IDictionary<int, ISet<ResolvedDependencyV2>> childrenForHierarchy)
        {
            var hierarchyKey = savedHierarchies.Pop();
            var children = GetChildren(hierarchyKey, childrenForHierarchy);

            // This is required to allow multiple resolved direct dependencies without any cross.
            foreach (var child in children)
            {
                // Children are listed by name and version before the parent is registered, and are
                // then linked as objects once the parent has its own generated Id.
                currentResolvedDependency.Children.Add(new ChildDependencyId(child.Id.Name, child.Id.Version));
            }

            // we should always use the new uniquely generated ID in the child links
            var generatedId = dependencyResolutionService.AddDependency(currentResolvedDependency);

            currentResolvedDependency.Id = new ResolvedDependencyId(generatedId,
                currentResolvedDependency.Id.Name, currentResolvedDependency.Id.Version);

            foreach (var child in children)
            {
                dependencyResolutionService.AddChildDependency(currentResolvedDependency, child);
            }

            // The key is removed together with the pop, which keeps the stack and the dictionary
            // in step.
            childrenForHierarchy.Remove(hierarchyKey);
        }

        /// <summary>
        /// When the the dependency tree parser ignores a certain dependency, we need to promote its children (if any) to its direct parent.
        /// </summary>
        private static void PromoteChildren(bool isDirect, int currentHierarchy, Stack<int> savedHierarchies,
            IDependencyResolutionService dependencyResolutionService,
            IDictionary<int, ISet<ResolvedDependencyV2>> childrenForHierarchy)
        {
            if (!HasChildren(currentHierarchy, savedHierarchies)) return;

            var hierarchyKey = savedHierarchies.Pop();
            var children = GetChildren(hierarchyKey, childrenForHierarchy);
            // An ignored direct row has no parent to take over its already registered children, so
            // those children are marked direct instead, matched by NodeId.
            if (isDirect)
            {
                dependencyResolutionService.MarkDependenciesAsDirect(resolvedDependency =>
                    children.FirstOrDefault(p => p.Id.NodeId == resolvedDependency.Id.NodeId) != null);
            }
            else
            {
                // Otherwise the children join the group at the ignored row's own depth, so the
                // ignored row's parent adopts them as its own.
                StoreDependenciesByHierarchy(currentHierarchy, savedHierarchies, childrenForHierarchy, children);
            }

            childrenForHierarchy.Remove(hierarchyKey);
        }

        private static void StoreDependenciesByHierarchy(int currentHierarchy, Stack<int> savedHierarchies,
            IDictionary<int, ISet<ResolvedDependencyV2>> childrenForHierarchy,
            ISet<ResolvedDependencyV2> currentDependencies)
        {
            // A depth is pushed only when its group is first created, so each waiting depth
            // appears once on the stack.
            if (childrenForHierarchy.TryGetValue(currentHierarchy, out var dependenciesForHierarchy))
            {
                dependenciesForHierarchy.UnionWith(currentDependencies);
            }
            else
            {
                savedHierarchies.Push(currentHierarchy);
                childrenForHierarchy.Add(currentHierarchy, currentDependencies);
            }
        }
    }
}
