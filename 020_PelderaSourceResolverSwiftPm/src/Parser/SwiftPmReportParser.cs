/*
 * Turns SwiftPM output into dependency nodes for the resolution service. ResolveReport strips
 * progress text from command output, reads the JSON tree and adds every package with its child
 * links, marking only top-level entries as direct. ResolveReportLockFile reads a Package.resolved
 * file through the version-aware converter and adds each pin as a flat, direct node. Both paths
 * name a package by its GitHub owner and repository when the URL allows it, and by the URL itself
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text.Json;
using System.Text.RegularExpressions;
using MoreLinq;
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.SwiftPm.Parser.LockFile;
using System.Diagnostics.CodeAnalysis;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.SwiftPm.Parser;

public sealed class SwiftPmReportParser : ISwiftPmReportParser
{
    private readonly IExtendedLogger _logger;
    private readonly Regex _githubRegex = new ("(?<=https://github.com/)(.*?)(?=\\.git$|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    /// <summary>
    /// Drops text from any of these progress words or any bracketed part to the end of its line, so
    /// such lines are removed before the text is parsed as JSON.
    /// </summary>
    private readonly Regex _regexCleanCommandResult = new("(?=(Fetching|Fetched|Cloning|Resolving|Computing|Computed|Working|Creating|\\[.+\\])).*",
                                                             RegexOptions.Multiline | RegexOptions.Compiled);
    /// <summary>
    /// Case-insensitive so lower-case report keys bind to the Pascal-case properties.
    /// </summary>
    private readonly JsonSerializerOptions _jsonSerializerOptions = new () {PropertyNameCaseInsensitive = true};

    public SwiftPmReportParser(IExtendedLogger logger)
    {
        _logger = logger;
    }

    public void ResolveReport(string swiftReport, IDependencyResolutionService dependencyResolutionService)
    {
        _logger.Debug("Resolve dependencies by Package.swift");

        try
        {
            swiftReport = CleanContentCommand(swiftReport);

            var swiftPmReportFile = JsonSerializer.Deserialize<SwiftPmReportFile>(swiftReport, _jsonSerializerOptions);

            if (swiftPmReportFile is not null)
            {
                swiftPmReportFile.Dependencies.ForEach(dependency =>
                {
                    dependency.IsDirect = true;

                    BuildTreeHappyFlow(dependency, dependencyResolutionService);
                });
            }

            _logger.Debug("Finished resolving dependencies by Package.swift");
        }
        catch (JsonException e)
        {
            // A JSON error is only logged and the method returns normally without rethrowing; this
            // handler must stay before the general one, which would otherwise wrap it.
            _logger.Warning("Could not deserialize swift report correctly. Attempting fallback", e);
        }
        catch (Exception e)
        {
            // Any other failure is rethrown as a hierarchy exception tagged SwiftPm, keeping only
            // the message.
            throw new BuildDependenciesHierarchyException(e.Message, ResolvingModuleType.SwiftPm);
        }
    }

    public void ResolveReportLockFile(string swiftReport, IDependencyResolutionService dependencyResolutionService)
    {
        _logger.Debug("Resolve dependencies by Package.resolved");

        try
        {
            // The converter attribute on ReportLockFile picks V1 or V2 from the version field.
            var swiftPmReportFile = Newtonsoft.Json.JsonConvert.DeserializeObject<ReportLockFile>(swiftReport);

            // Pins carry no nesting, so each one becomes a direct node with no children.
            foreach (var pin in swiftPmReportFile.Pins)
            {
                pin.IsDirect = true;

                BuildTreeLockFile(pin, dependencyResolutionService);
            }
        }
        catch (Exception)
        {
            // Every failure surfaces with this fixed message and the original exception is not
            // attached.
            throw new BuildDependenciesHierarchyException("Unexpected error resolving dependencies by Package.resolved", ResolvingModuleType.SwiftPm);
        }

        // Only reached when every pin was added.
        _logger.Debug("Finished resolving dependencies by Package.resolved");
    }

    private void BuildTreeLockFile(IReportLockFilePin dependency, IDependencyResolutionService dependencyResolutionService)
    {
        _logger.Debug($"Looking for dependency {dependency.Package}");

        // Version falls back to Branch only when the state's version is null; for example a pin
        // with version null and branch "main" gets version "main".
        var node = CreateSwiftPm(Guid.NewGuid(), BuildName(dependency.RepositoryUrl), dependency.State.Version ?? dependency.State.Branch, false, dependency.IsDirect, dependency.RepositoryUrl);

        dependencyResolutionService.AddDependency(node);
    }

    /// <summary>
    /// Builds the subtree depth-first: each child is built and added to the service before its
    /// parent, then the parent is added and linked to each child. Every call makes a new Guid, so a
    /// package reached through two parents becomes two nodes. Returns the node so the caller can
    /// record it as a child.
    /// </summary>
    private ResolvedDependencyV2 BuildTreeHappyFlow(SwiftPmReportFile reportFile, IDependencyResolutionService dependencyResolutionService)
    {
        _logger.Debug($"Looking for dependency {reportFile.Name}");

        var node = CreateSwiftPm(Guid.NewGuid(), BuildName(reportFile.Url), reportFile.Version, false, reportFile.IsDirect, reportFile.Url);
        var children = new List<ResolvedDependencyV2>();

        foreach (var child in reportFile.Dependencies.EmptyIfNull())
        {
            var dependency = BuildTreeHappyFlow(child, dependencyResolutionService);
            // The parent's child list refers to children by name and version, not by Guid.
            node.Children.Add(new ChildDependencyId(dependency.Id.Name, dependency.Id.Version));

            children.Add(dependency);
        }

        dependencyResolutionService.AddDependency(node);
        // Links are added only after the parent itself is in the service.
        children.ForEach(x => dependencyResolutionService.AddChildDependency(node, x));

        return node;
    }

    private string BuildName(string reportFileUrl)
    {
        // Slashes become colons, so "apple/swift-log" gives "apple:swift-log". A null URL makes
        // Regex.Match throw.
        var name = _githubRegex.Match(reportFileUrl).Value.Replace("/", ":");

        if (!string.IsNullOrWhiteSpace(name))
        {
            return name;
        }

        _logger.Debug(reportFileUrl + " does not match github regex");

        return reportFileUrl;
    }

    private string CleanContentCommand(string content)
    {
        return _regexCleanCommandResult.Replace(content, string.Empty).Trim();
    }

    /// <summary>
    /// The constructor takes isDirect before isDevelopment, the reverse of this method's parameter
    /// order; the URL is kept in the additional data.
    /// </summary>
    private static ResolvedDependencyV2 CreateSwiftPm(Guid nodeId, string name, string version, bool isDevelopment, bool isDirect, string resolvedUrl = null)
    {
        return new ResolvedDependencyV2(nodeId,
                                        name,
                                        version,
                                        isDirect,
                                        isDevelopment,
                                        ResolvingModuleType.SwiftPm,
                                        false,
                                        false,
                                        new ResolvedDependencyAdditionalData {ResolvedUrl = resolvedUrl});
    }
}
