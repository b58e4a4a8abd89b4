/*
 * Parses the text tree printed by a Gradle dependencies report into flat rows and converts each
 * row into a resolved dependency. Parse splits the output into configuration sections, each a
 * header line followed by tree lines up to a blank line, and keeps sections according to included
 * or excluded scope names. It then drops unusable sections and lines and parses each remaining
 * line into a row with group, artifact, version, depth and dev or plugin flags. A row from a
 * failed resolution either throws or marks the whole result as partial, depending on the caller's
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

namespace Peldera.SourceResolver.Gradle.Models
{
    public sealed class GradleTextTreeRow : IGradleTextTreeRow
    {
        /// <summary>
        /// Characters that draw the tree: they are trimmed off line ends and also used to find
        /// where the tree begins.
        /// </summary>
        private readonly char[] _dependencyCharsPrefix = ['+', '|', '\\'];

        /// <summary>
        /// A resolved version containing any of these characters is treated as a range or dynamic
        /// version, and its row is dropped.
        /// </summary>
        private readonly char[] _versionRangeDeclaration = ['+', '[', ']', '(', ')'];

        private string GroupId { get; set; } = null!;

        private string ArtifactId { get; set; } = null!;

        private string Version { get; set; } = null!;

        private bool Development { get; set; }

        private bool Plugin { get; set; }

        /// <summary>
        /// Column offset of the artifact coordinates within the tree line; it grows with nesting
        /// depth (see GetHierarchyLevel).
        /// </summary>
        public int Hierarchy { get; set; }

        /// <summary>
        /// Set only on project-to-project rows, which stay in the result but carry this flag.
        /// </summary>
        public bool ShouldBeIgnored { get; set; }

        /// <summary>
        /// Each call creates a new Guid, so converting the same row twice yields two distinct ids;
        /// the name is group and artifact joined by ':' and the test flag is false here.
        /// </summary>
        public ResolvedDependencyV2 ToResolvedDependencyV2(bool isDirect)
        {
            return new ResolvedDependencyV2(id: Guid.NewGuid(), name: $"{GroupId}:{ArtifactId}", version: Version, isDirect: isDirect, isDevelopment: Development, resolvingModuleType: ResolvingModuleType.Gradle, isPluginDependency: Plugin, isTestDependency: false, additionalData: new ResolvedDependencyAdditionalData
            {
                ArtifactId = ArtifactId,
                GroupId = GroupId
            });
        }

        public DependencyServiceResolutionResult<IGradleTextTreeRow> Parse(string rawOutput, bool ignoreFailedDependencies, ICollection<string>? excludedScopes = null, ICollection<string>? includedScopes = null, ICollection<string>? devDependenciesScopes = null, ICollection<string>? pluginDependenciesScopes = null)
        {
            // Splitting on both "\n" and Environment.NewLine separates lines cleanly when the
            // output uses the platform's line ending.
            string[] lines = rawOutput.Split(["\n", Environment.NewLine], StringSplitOptions.None);
            (var partialResult, ImmutableList<IGradleTextTreeRow> parsedDependencies) = SplitGradleOutputByDependencyConfigurations(lines.ToList(), excludedScopes, includedScopes).Where(delegate (GroupDependencies deps)
            {
                return !ShouldIgnoreSection(deps.DependencyTextRows);
            }).SelectMany(delegate (GroupDependencies deps)
            {
                var group = deps.Group;
                return (from l in deps.DependencyTextRows.Where((string l) => !ShouldIgnoreLine(l))
                        select ParseSingleOutputLine(l, @group, ignoreFailedDependencies, devDependenciesScopes, pluginDependenciesScopes) into parseResult
                        where parseResult.Item2 != null
                        select parseResult);
            }).Aggregate((partialResult: false, parsedDependencies: ImmutableList<IGradleTextTreeRow>.Empty), ((bool partialResult, ImmutableList<IGradleTextTreeRow> parsedDependencies) result, (bool fail, IGradleTextTreeRow? rowResult) rowResult) => (partialResult: (result.partialResult || rowResult.fail), parsedDependencies: result.parsedDependencies.Add(rowResult.rowResult!)));
            // IsPartialResult is true if any kept row came from a FAILED line; with no rows the
            // seed yields an empty list and false.
            return new DependencyServiceResolutionResult<IGradleTextTreeRow>
            {
                Dependencies = parsedDependencies,
                IsPartialResult = partialResult
            };
        }

        /// <summary>
        /// Any line carrying the "(n)" marker is excluded entirely, even if it would otherwise
        /// parse.
        /// </summary>
        private bool ShouldIgnoreLine(string line)
        {
            return line.Contains("(n)");
        }

        /// <summary>
        /// Scanning starts at the line just above the first tree line, and each run of non-blank
        /// lines is one section whose first line names the configuration. When includedScopes is
        /// non-empty only those names are kept and excludedScopes is ignored; otherwise every name
        /// not in excludedScopes is kept.
        /// </summary>
        private IEnumerable<GroupDependencies> SplitGradleOutputByDependencyConfigurations(IReadOnlyCollection<string> gradleOutput, ICollection<string>? excludedScopes, ICollection<string>? includedScopes)
        {
            List<GroupDependencies> groupDependencies = new List<GroupDependencies>();
            if (gradleOutput == null || gradleOutput.Count == 0)
            {
                return groupDependencies;
            }
            if (excludedScopes == null)
            {
                excludedScopes = new List<string>();
            }
            if (includedScopes == null)
            {
                includedScopes = new List<string>();
            }

            // After a section, index jumps past it with += groupStr.Count and the loop's own += 1
            // skips the blank line that ended it; a lone blank line gives an empty run and only
            // advances by one.
            for (int index = FindStartingIndex(gradleOutput); index < gradleOutput.Count; index += 1)
            {
                var groupStr = gradleOutput.Skip(index).TakeWhile((string s) => !s.IsNullOrWhitespace()).ToList();
                if (groupStr.Any())
                {
                    var firstLine = groupStr.First();
                    string dependencyGroup = ParseConfigurationName(firstLine);
                    if (includedScopes.Count > 0 && includedScopes.Contains(dependencyGroup) || (!includedScopes.Any() && !excludedScopes.Contains(dependencyGroup)))
                    {
                        groupDependencies.Add(new GroupDependencies
                        {
                            Group = dependencyGroup,
                            DependencyTextRows = groupStr.Skip(1).ToList()
                        });
                    }
                }

                index += groupStr.Count;
            }

            return groupDependencies;
        }
        /// <summary>
        /// Returns the index of the line just above the first line that starts with +, | or \,
        /// treating it as that section's header. With no tree lines it returns the count, so the
        /// section loop never runs.
        /// </summary>
        private int FindStartingIndex(IReadOnlyCollection<string> gradleOutput)
        {
            var allIndexes = gradleOutput.Select((line, index) => (line, index)).Where(
                     tuple => _dependencyCharsPrefix.Any(tuple.line.StartsWith)).Select(tuple => tuple.index);
            if (!allIndexes.Any())
            {
                return gradleOutput.Count;
            }
            return allIndexes.First() - 1;
        }

        /// <summary>
        /// A section is skipped when it has no rows, when its first row is "No dependencies", or
        /// when its first row has no "-- " tree marker.
        /// </summary>
        private bool ShouldIgnoreSection(IReadOnlyCollection<string> flatDependencies)
        {
            return flatDependencies.IsNullOrEmpty() || flatDependencies.First().Equals("No dependencies") || GetHierarchyLevel(flatDependencies.First().Trim()) < 0;
        }

        /// <summary>
        /// Returns (fail, row): row is null for lines to drop, and fail is true only for a FAILED
        /// line when the caller asked to ignore failures, because otherwise this method throws.
        /// </summary>
        private (bool fail, IGradleTextTreeRow? row) ParseSingleOutputLine(string flatDependencyLine, string dependencyGroup, bool ignoreFailedDependencies, ICollection<string>? devDependenciesScopes, ICollection<string>? pluginDependenciesScopes)
        {
            ExtractGradleDependencyProperties(flatDependencyLine, out var groupId, out var artifactId, out var version, out var hierarchyIndex, out var fail);
            if (pluginDependenciesScopes == null)
            {
                pluginDependenciesScopes = new List<string>();
            }
            bool isPlugin = pluginDependenciesScopes.Contains(dependencyGroup);
            // A project line such as "+--- project :core" keeps group "project" and artifact
            // "core", gets placeholder version "1" and the dev flag, and is marked
            // ShouldBeIgnored. This check comes before the version test, which would otherwise
            // drop the line for having no version.
            if (groupId.EqualsIgnoreCase("project"))
            {
                return (fail: false, row: new GradleTextTreeRow
                {
                    GroupId = groupId,
                    ArtifactId = artifactId,
                    Version = "1",
                    Hierarchy = hierarchyIndex,
                    Development = true,
                    Plugin = isPlugin,
                    ShouldBeIgnored = true
                });
            }
            // A line ending "g:a:x.+" keeps "x.+" as its version and is dropped, while "g:a:x.+ ->
            // v2" keeps only "v2" and survives.
            bool hasVersionRange = version.Any((char c) => _versionRangeDeclaration.Contains(c));
            if (version.IsNullOrWhitespace() || hasVersionRange)
            {
                return (fail: false, row: null);
            }
            // Failure is checked only after range and empty-version lines are dropped, so a FAILED
            // line with a range version never throws.
            if (fail && !ignoreFailedDependencies)
            {
                throw new PrivateArtifactoryInaccessibleException($"Gradle failed to resolve {groupId} {artifactId} {version}", ResolvingModuleType.Gradle, null, null, null);
            }
            if (devDependenciesScopes == null)
            {
                devDependenciesScopes = new List<string>();
            }
            // The configuration name is compared in lowercase, so names like testRuntimeClasspath
            // or developmentOnly count as dev, as does any name found exactly in
            // devDependenciesScopes.
            bool isDev = dependencyGroup.ToLower().Contains("test") || dependencyGroup.ToLower().Contains("development") || devDependenciesScopes.Contains(dependencyGroup);
            GradleTextTreeRow row = new GradleTextTreeRow
            {
                GroupId = groupId,
                ArtifactId = artifactId,
                Version = version,
                Hierarchy = hierarchyIndex,
                Development = isDev,
                Plugin = isPlugin
            };
            return (fail, row);
        }

        /// <summary>
        /// Example: "+--- g:a:v1 -&gt; v2 (*)" splits on ':' into three parts; hierarchy 4 removes
        /// "--- ", giving group "g", artifact "a", and the text after "-&gt;" cleaned to "v2". A
        /// two-part line "+--- g:a -&gt; v2" takes the artifact and version from either side of
        /// "-&gt;".
        /// </summary>
        private void ExtractGradleDependencyProperties(string flatDependencyLine, out string groupId, out string artifactId, out string version, out int hierarchyIndex, out bool fail)
        {
            string[] parts = flatDependencyLine.TrimEnd().Split(':');
            hierarchyIndex = GetHierarchyLevel(flatDependencyLine);
            artifactId = string.Empty;
            groupId = string.Empty;
            version = string.Empty;
            fail = false;
            if (hierarchyIndex < 0)
            {
                return;
            }
            // Tree characters are trimmed from both ends and then hierarchyIndex characters of
            // indent and marker are cut off; this works because GetHierarchyLevel measures on the
            // same trimmed string.
            groupId = parts[0].Trim(_dependencyCharsPrefix).Substring(hierarchyIndex).Trim();
            if (parts.Length == 3)
            {
                artifactId = parts[1].Trim();
                string[] versionParts = parts[2].Split("->");
                if (versionParts.Last().EndsWith("FAILED", StringComparison.OrdinalIgnoreCase))
                {
                    fail = true;
                }
                version = CleanVersion(versionParts.Last());
            }
            else if (parts.Length < 2)
            {
                return;
            }
            // For three parts, parts[1] holds no "->", so this block leaves the values already set
            // untouched.
            string[] artifactParts = parts[1].Split("->");
            if (artifactParts.Length == 2)
            {
                artifactId = artifactParts[0].Trim();
                if (artifactParts[1].EndsWith("FAILED", StringComparison.OrdinalIgnoreCase))
                {
                    fail = true;
                }
                version = CleanVersion(artifactParts[1]);
            }
            // For a project line the group part ends with "project", so the untrimmed text after
            // ':' becomes the artifact id.
            if (parts.Length == 2 && parts[0].TrimEnd().EndsWith("project"))
            {
                artifactId = parts[1];
            }
        }

        /// <summary>
        /// Removes the "(n)", "(*)" and "(c)" markers and the FAILED suffix wherever they appear,
        /// then trims, so " v2 (*)" becomes "v2".
        /// </summary>
        private static string CleanVersion(string originalVersion)
        {
            return originalVersion
                .Replace("(n)", "")
                .Replace("(*)", "")
                .Replace("(c)", "")
                .Replace("FAILED", string.Empty)
                .Trim();
        }


        /// <summary>
        /// Example: "+--- g:a:v" trims the leading '+' to "--- g:a:v", where "-- " is first found
        /// at 1, giving 1 + 3 = 4. The nested "|    \--- g:a:v" loses only the '|', leaving four
        /// spaces, '\' and "--- ", so the marker is at 6 and the level is 9. Lines without "-- "
        /// return -1.
        /// </summary>
        private int GetHierarchyLevel(string flatDependencyLine)
        {
            int markerIndex = flatDependencyLine.Trim(_dependencyCharsPrefix).IndexOf("-- ", StringComparison.Ordinal);
            if (markerIndex < 0)
            {
                return markerIndex;
            }
            return markerIndex + "-- ".Length;
        }

        /// <summary>
        /// Takes the text before the first " - ", so "compileClasspath - Compile classpath..."
        /// gives "compileClasspath"; with no separator, or one at the very start, the whole line is
        /// the name.
        /// </summary>
        private static string ParseConfigurationName(string firstLine)
        {
            int separatorIndex = firstLine.IndexOf(" - ", StringComparison.Ordinal);
            if (separatorIndex < 1)
            {
                return firstLine;
            }
            return firstLine.Substring(0, separatorIndex);
        }

        /// <summary>
        /// One configuration section: its name and the tree lines under its header.
        /// </summary>
        private sealed class GroupDependencies
        {
            public string Group { get; set; } = null!;

            public IReadOnlyCollection<string> DependencyTextRows { get; set; } = null!;
        }
    }
}
