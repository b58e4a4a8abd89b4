/*
 * Turns Podfile.lock text into ResolvedDependencyV2 nodes keyed by pod name. SeparateFileLines
 * keeps the entry lines of PODS: and the names under DEPENDENCIES:, stopping at SPEC REPOS:.
 * ProcessDependencyLines reads the PODS entries. There, two-space lines declare pods and
 * four-space lines list children of the last pod ending in a colon, with names rewritten to a
 * colon-joined form. GetResolvedDependenciesV2 gives each pod a fresh Guid and keeps only child
 * links to pods present in the file, with the child's locked version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.Infra;

namespace Peldera.SourceResolver.CocoaPods.Parser;

public sealed class PodfileLockParser : IPodfileLockParser
{
    private const string DirectDepsFirstLine = "DEPENDENCIES:";
    private const string SpecPodsFirstLine = "SPEC REPOS:";
    private const string PodsFirstLine = "PODS:";

    private readonly IExtendedLogger _logger;

    public PodfileLockParser(IExtendedLogger logger)
    {
        _logger = logger;
    }

    public IDictionary<string, ResolvedDependencyV2> ParsePodfileLock(string fileContent)
    {
        // Splitting on both CRLF and LF lets section headers match exactly for either line ending.
        // RemoveEmptyEntries drops blank lines before parsing.
        var (dependencyLines, directPodLines) = SeparateFileLines(
            fileContent.Split([ "\r\n", "\n", Environment.NewLine ],StringSplitOptions.RemoveEmptyEntries));

        var podfileLockDependencies = ProcessDependencyLines(dependencyLines, directPodLines);

        return GetResolvedDependenciesV2(podfileLockDependencies);
    }

    private static (IEnumerable<string> AllDependencies, IEnumerable<string> AllDirectPods) SeparateFileLines(string[] fileLines)
    {
        Ensure.NotNullOrEmpty(nameof(fileLines), fileLines);
        // The flags are never cleared. Once DEPENDENCIES: is seen it takes precedence over PODS:,
        // so each later line up to SPEC REPOS: or the end counts as a direct pod; lines before
        // PODS: are ignored.
        var currentSectionIsPods = false;
        var currentSectionIsDirectDeps = false;
        var finishedReadingLines = false;
        var allElementsInPodsSection = new List<string>();
        // A set, so a pod listed twice is kept once. Names stay in slash form, e.g.
        // Firebase/Analytics, for the IsDirect lookup.
        var allElementsInDependenciesSection = new HashSet<string>();

        foreach (var line in fileLines)
        {
            switch (line)
            {
                case PodsFirstLine:
                    currentSectionIsPods = true;
                    break;
                case DirectDepsFirstLine:
                    currentSectionIsDirectDeps = true;
                    break;
                case SpecPodsFirstLine:
                    finishedReadingLines = true;
                    break;
                default:
                    if (currentSectionIsDirectDeps)
                        allElementsInDependenciesSection.Add(ParseDirectPodLine(line));
                    else if (currentSectionIsPods)
                        allElementsInPodsSection.Add(line);
                    break;
            }
            // Checked after the switch, so the SPEC REPOS: header itself ends the loop.
            if (finishedReadingLines)
                break;
        }

        return (allElementsInPodsSection, allElementsInDependenciesSection);
    }

    private static IDictionary<string, PodfileLockDependency> ProcessDependencyLines(IEnumerable<string> allDependenciesLines, IEnumerable<string> allDirectPodsLines)
    {
        var dependencies = new Dictionary<string, PodfileLockDependency>();
        var currentDependency = new PodfileLockDependency();

        foreach (var rawPod in allDependenciesLines)
        {
            if (rawPod.StartsWith("  - "))
            {
                var isNewDependencyBeingDeclared = rawPod.EndsWith(":");

                // A pod with children is stored only when the next such pod starts or after the
                // loop, so all its child lines have been added by then.
                if (!string.IsNullOrEmpty(currentDependency.Name) && isNewDependencyBeingDeclared)
                {
                    dependencies[currentDependency.Name] = currentDependency;
                }

                // Example: '  - "Firebase/Analytics (10.0.0)":' becomes ["Firebase/Analytics",
                // "(10.0.0)"]. A line without a version token makes splits[1] throw, which the
                // resolver reports as FailedToResolve.
                var splits = rawPod.Replace("  - ", string.Empty).Replace("\"", string.Empty).TrimEnd(':')
                    .Split(" ");

                var name = BuildName(splits[0]);
                var version = splits[1].TrimStart('(').TrimEnd(')');

                // IsDirect compares the raw slash-form name with the DEPENDENCIES names, before
                // BuildName rewrites it.
                var newDependency = new PodfileLockDependency(
                    name,
                    version,
                    allDirectPodsLines.Contains(splits[0])
                );

                if (isNewDependencyBeingDeclared)
                {
                    currentDependency = newDependency;
                }
                else
                {
                    // Leaf pods are stored at once and do not replace currentDependency.
                    dependencies[name] = newDependency;
                }
            }
            else if (rawPod.StartsWith("    - "))
            {
                // Only the child's name is kept. Its constraint, e.g. (~> 10.0), is dropped, and
                // the locked version comes later from the child's own entry.
                var childName = BuildName(rawPod.Replace("    - ", string.Empty)
                    .Replace("\"", string.Empty)
                    .Split(" ")[0]);
                currentDependency.Children.Add(childName);
            }
        }

        if (!string.IsNullOrEmpty(currentDependency.Name))
        {
            dependencies.TryAdd(currentDependency.Name, currentDependency);
        }

        return dependencies;
    }

    /// <summary>
    /// Examples: Alamofire gives Alamofire:Alamofire, and Firebase/Analytics gives
    /// Firebase:Analytics.
    /// </summary>
    private static string BuildName(string name) => !name.Contains("/")
        ? $"{name}:{name}"
        : name.Replace("/", ":");

    private IDictionary<string,ResolvedDependencyV2> GetResolvedDependenciesV2(IDictionary<string, PodfileLockDependency> dependencies)
    {
        var dependencyNamesMap = new Dictionary<string, ResolvedDependencyV2>();

        foreach (var(_, dependency) in dependencies)
        {
            // A new Guid per pod means node ids differ on every parse of the same file.
            var resolvedDependency = CreateResolvedDependency(Guid.NewGuid(),dependency.Name, dependency.Version, dependency.IsDirect);

            foreach (var childName in dependency.Children)
            {
                // Children are looked up in the colon form that the keys use. Missing ones only
                // log a warning.
                if (dependencies.TryGetValue(childName, out var childDependency))
                {
                    resolvedDependency.Children.Add(new ChildDependencyId(childName, childDependency.Version));
                }
                else
                {
                    _logger.Warning($"The dependency {childName} was not found in the lock file.");
                }
            }
            
            dependencyNamesMap.Add(dependency.Name, resolvedDependency);
        }

        return dependencyNamesMap;
    }
    
    private static ResolvedDependencyV2 CreateResolvedDependency(Guid nodeId, string name, string version, bool isDirect)
        => new(
            id: nodeId,
            name: name,
            version: version,
            isDirect: isDirect,
            isDevelopment: false,
            resolvingModuleType: ResolvingModuleType.CocoaPods);
	
    /// <summary>
    /// Example: '  - "Firebase/Analytics (~&gt; 10.0)"' gives Firebase/Analytics.
    /// </summary>
    private static string ParseDirectPodLine(string line)
    {
        line = line.Replace("  - ", string.Empty);
        return line.Split(" ")[0].TrimStart('"').TrimEnd('"');
    }    
}
