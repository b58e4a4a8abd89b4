/*
 * Turns an sbt dependency graph in .dot text into a flat list of rows, each with its depth. Parse
 * first collects every edge into a map of nodes keyed by the quoted coordinate text. A node counts
 * as direct only while it never appears as an edge target. Parse then walks depth first from the
 * children of those root nodes and emits one row for each node that is not evicted, with its depth
 * as Hierarchy. Rows are later compared by coordinates, can be flagged as development, and are
 * then converted to resolved dependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

namespace Peldera.SourceResolver.Sbt.Models
{
    public sealed class SbtTextTreeRow : ITextTreeRow
    {
        /// <summary>
        /// Organization, Name and Version hold the three colon-separated parts of a coordinate;
        /// only the constructor and the parser fill them.
        /// </summary>
        private string Organization { get; set; }
        private string Name { get; set; }
        private string Version { get; set; }
        private bool Development { get; set; }
        /// <summary>
        /// Depth in the tree: 0 for dependencies directly under a root node, and one more for each
        /// non-evicted level below.
        /// </summary>
        public int Hierarchy { get; set; }
        public bool ShouldBeIgnored { get; set; }

        public SbtTextTreeRow(string organization, string name, string version, bool development, int hierarchy)
        {
            Name = name;
            Version = version;
            Hierarchy = hierarchy;
            Development = development;
            Organization = organization;
        }

        /// <summary>
        /// Used by the row factory's object initializer, so Development stays false until
        /// SetAsDevDependency runs.
        /// </summary>
        private SbtTextTreeRow()
        {
        }

        public ResolvedDependencyV2 ToResolvedDependencyV2(bool isDirect)
        {
            // A new Guid is drawn on each call, so converting the same row twice gives two
            // different ids; the name joins organization and name with a colon.
            return new ResolvedDependencyV2(Guid.NewGuid(),
                Organization + ":" + Name,
                Version,
                isDirect,
                Development,
                ResolvingModuleType.Sbt,
                false);
        }

        /// <summary>
        /// Matches an edge of a .dot file: the source, the target and an optional evicted marker.
        /// </summary>
        private const string DiscardUnnecessaryLinesRegex =
            "\\s+\"(?<source>.*)\"\\s+->\\s+\"(?<target>.*)\"(\\s+(?<evicted>\\[.*\\]))*\\n";

        /// <summary>
        /// This method is responsible for parsing .dot files of sbt. Each dependency is in a row of the text e.g. 
        /// "org.javalite:javalite-common:1.4.29" -> "org.javalite:javalite-common:1.4.29"
        /// </summary>
        /// <param name="rawOutput">Content of the file</param>
        /// <returns>Returns tree structure</returns>
        public static DependencyServiceResolutionResult<SbtTextTreeRow> Parse(string rawOutput)
        {
            // Keyed by the exact text inside the quotes, so every edge that names a coordinate
            // shares one SbtDependency object.
            var allDependencies = new Dictionary<string, SbtDependency>();

            ParseFileOutputToObjects(allDependencies, rawOutput);

            // Roots are nodes never seen as a target, and their children form the top level. For
            // edges "p" -> "a" and "a" -> "b", p is the only root, so a becomes a row at depth 0
            // and b a row at depth 1, while p itself gets no row.
            var directDependencies =
                allDependencies.Where(x => x.Value.IsDirect)
                    .SelectMany(x => x.Value.Children);
            
            var dependencyServiceResolutionResult = new DependencyServiceResolutionResult<SbtTextTreeRow>()
            {
                Dependencies = BuildSbtTextTree(allDependencies, directDependencies, new HashSet<SbtDependency>()),
                IsPartialResult = false
            };

            return dependencyServiceResolutionResult;
        }

        private static void ParseFileOutputToObjects(IDictionary<string, SbtDependency> allDependencies,
            string rawOutput)
        {
            // Identical edge lines are kept once, compared by the whole matched text including any
            // attribute block.
            var lines = Regex.Matches(rawOutput, DiscardUnnecessaryLinesRegex)
                .DistinctBy(p => p.Value)
                .ToList();
            foreach (var i in Enumerable.Range(0, lines.Count))
            {
                var regexMatch = lines[i];
                var source = regexMatch.Groups["source"].Value;
                var target = regexMatch.Groups["target"].Value;
                var evicted = regexMatch.Groups["evicted"].Value;

                // skip self
                if (source == target)
                    continue;

                // Nodes start as direct only when first created as a source; the target step below
                // clears the flag whichever order the edges come in.
                var sourceDependency = GetNode(allDependencies, source) ?? CreateNode(allDependencies, source, true);
                // Eviction is set from every edge where the node is the source, so any such
                // edge marked as evicted decides it.
                sourceDependency.Evicted |= !string.IsNullOrEmpty(evicted);

                var targetDependency = GetNode(allDependencies, target) ?? CreateNode(allDependencies, target, false);
                targetDependency.IsDirect = false;
                // The same child is added twice only when two distinct lines name the same pair,
                // for example with different attribute blocks.
                sourceDependency.Children.Add(targetDependency);
            }
        }

        /// <summary>
        /// Returns rows in pre-order. parentList gets the current node before it is copied for the
        /// recursion, so it holds the ancestors and also earlier siblings at each level. A node
        /// found there still gets a row, but its children are not walked again; sets compare by
        /// reference, which the map keeps one-to-one with Text. With A -&gt; B and B -&gt; A, the
        /// walk emits A, B, then A again and stops.
        /// </summary>
        private static IReadOnlyCollection<SbtTextTreeRow> BuildSbtTextTree(IDictionary<string, SbtDependency> allDependencies, IEnumerable<SbtDependency> dependencies,
            ISet<SbtDependency> parentList, int parentHierarchy = -1)
        {
            var result = new List<SbtTextTreeRow>();

            foreach (var dependency in dependencies)
            {
                // A text missing from the map aborts the whole parse with
                // BuildDependenciesHierarchyException.
                var node = GetNode(allDependencies, dependency.Text);
                if (node == null)
                    throw new BuildDependenciesHierarchyException($"The dependency: {dependency.Text} was not found!",
                        ResolvingModuleType.Sbt);
                // An evicted node keeps its parent's depth, so its children take the place where
                // the evicted node would have been.
                var currentHierarchy = parentHierarchy;
                //don't save evicted nodes as rows
                if (!node.Evicted)
                {
                    currentHierarchy++;
                    result.Add(CreateSbtTextTreeRow(dependency.Text, currentHierarchy));
                }

                // Including parentList to avoid circular dependencies
                if (!parentList.Contains(dependency))
                {
                    parentList.Add(dependency);
                    result.AddRange(BuildSbtTextTree(allDependencies, node.Children, new HashSet<SbtDependency>(parentList),currentHierarchy));
                }
            }

            return result;
        }

        private static SbtDependency? GetNode(IDictionary<string, SbtDependency> map, string dependency)
        {
            return map.TryGetValue(dependency, out SbtDependency node)
                ? node
                : null;
        }

        private static SbtDependency CreateNode(IDictionary<string, SbtDependency> map, string dependency,
            bool isDirect)
        {
            var node = new SbtDependency(dependency, isDirect);
            // Reached only after a lookup missed, so the add succeeds and the returned node is the
            // one stored.
            map.TryAdd(dependency, node);
            return node;
        }

        private static SbtTextTreeRow CreateSbtTextTreeRow(string dependency, int hierarchy)
        {
            // "org.javalite:javalite-common:1.4.29" splits into organization, name and version;
            // missing parts become empty strings and parts after the third are dropped.
            var coords = dependency.Split(":");
            return new SbtTextTreeRow
            {
                Hierarchy = hierarchy,
                Name = coords.ElementAtOrDefault(1)?.Trim() ?? string.Empty,
                Version = coords.ElementAtOrDefault(2)?.Trim() ?? string.Empty,
                Organization = coords.ElementAtOrDefault(0)?.Trim() ?? string.Empty
            };
        }

        /// <summary>
        /// Compares the objects for the tree calculations
        /// </summary>
        /// <param name="obj">dependency object</param>
        /// <returns>true if exists</returns>
        public bool Compare(SbtTextTreeRow? obj)
        {
            // Only coordinates count; Hierarchy and Development are ignored, so the same artifact
            // at different depths compares equal.
            return obj != null && Name == obj.Name
                               && Organization == obj.Organization
                               && Version == obj.Version;
        }

        /// <summary>
        /// Sets the dependency to a development one
        /// </summary>
        public void SetAsDevDependency()
        {
            Development = true;
        }

        /// <summary>
        /// One graph node per distinct coordinate text, identified by reference.
        /// </summary>
        internal sealed class SbtDependency
        {
            public SbtDependency(string name, bool isDirect)
            {
                Text = name;
                Evicted = false;
                IsDirect = isDirect;
                Children = new List<SbtDependency>();
            }

            public string Text { get; }
            public bool Evicted { get; set; }
            /// <summary>
            /// Stays true only for nodes that never appear as a target; their children start the
            /// tree.
            /// </summary>
            public bool IsDirect { get; set; }
            public List<SbtDependency> Children { get; }

            public override string ToString()
            {
                return Text;
            }
        }
    }
}
