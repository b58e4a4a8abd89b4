/*
 * Turns the parsed lock-file state held by the parser into a dependency tree inside the resolution
 * service. Each top-level dependency is matched to the first spec with the same name. From there
 * the converter recurses through spec dependencies, adding each node and linking it to its parent.
 * The parser must already have processed a file, because Specs and Dependencies are read straight
 * from it. Either way the status ends up as FullResults, even when the specs are empty or some
 * children fail to load.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.DTO;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;

public sealed class RubyGemsLockFileConverter(IExtendedLogger logger) : IRubyGemsLockFileConverter
{
    private readonly IExtendedLogger _logger = logger;

    public void FillDependencies(IRubyGemsLockFileParser parser, IDependencyResolutionService resolutionService,
        bool isDevelopment)
    {
        // An empty spec list still counts as a complete result; only the message differs.
        if (!parser.Specs.Any())
        {
            resolutionService.SetMessage($"No Dependencies Found");
            resolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
            return;
        }

        resolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
        // A top-level dependency with no spec of the same name is skipped without logging.
        foreach (var dependency in parser.Dependencies)
        {
            var dependencyValue = dependency.Value;

            var specification = GetDependencyForName(parser, dependencyValue.Name);
            if (specification is not null)
            {
                // The same flag fills both the development and the test arguments, so one value
                // marks the whole tree.
                HandleDependencies(parser, specification, resolutionService, parent: null,
                    isDevelopment: isDevelopment, isDevelopment);
            }
        }
    }

    /// <summary>
    /// Uses exact, case-sensitive name equality and returns the first match, so when names repeat
    /// only the first spec is used.
    /// </summary>
    private GemDependency? GetDependencyForName(IRubyGemsLockFileParser parser, string dependencyName) =>
        parser.Specs.FirstOrDefault(spec => spec.Name == dependencyName);

    private void HandleDependencies(
        IRubyGemsLockFileParser parser,
        GemDependency specification,
        IDependencyResolutionService service,
        ResolvedDependencyV2? parent,
        bool isDevelopment,
        bool isTestDependency)
    {
        // The node is direct only at the root call, where parent is null. A spec without a version
        // gets an empty version string.
        ResolvedDependencyV2 resolvedDependency = new(
            Guid.NewGuid(),
            specification.Name,
            specification.Version?.Version ?? string.Empty,
            isDirect: parent == null,
            isDevelopment,
            ResolvingModuleType.RubyGems,
            false,
            isTestDependency);

        // The node is added before it is linked to its parent, and before its own children are
        // visited.
        service.AddDependency(resolvedDependency);

        if (parent != null)
        {
            service.AddChildDependency(parent, resolvedDependency);
        }

        // Looks the spec up again by its own name, so with duplicate names the children come from
        // the first spec of that name.
        var children = GetDependencyForName(parser, specification.Name)?.Dependencies;

        if (children == null)
        {
            return;
        }

        foreach (var child in children)
        {
            // Null entries and bundler, matched without regard to case, are never added to the
            // tree.
            if (child is null
                || child.Name.Equals("bundler", StringComparison.InvariantCultureIgnoreCase))
            {
                continue;
            }

            try
            {
                var childSpec = GetDependencyForName(parser, child.Name);
                // When no spec matches, childSpec is null. The recursive call then throws on its
                // first member access, and the catch below logs it.
                HandleDependencies(parser, childSpec!, service, resolvedDependency, isDevelopment, isTestDependency);
            }
            catch (Exception ex)
            {
                // The catch covers the child's whole subtree. A failure deep down stops that
                // branch, but nodes added before the failure stay in the service, and the loop
                // goes on to the next child.
                this._logger.Info($"Failed to load dependency {child.Name}", ex);
            }
        }
    }
}
