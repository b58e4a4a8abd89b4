/*
 * Builds the scan's dependency graph for a Yarn v1 project. yarn.lock in the given directory is
 * parsed into entries keyed by their comma-joined specifiers. The root package.json and each
 * workspace manifest then decide which entries are production, development and direct. Production
 * marking runs before development marking, so an entry reachable from both keeps only the
 * production flag. Each lock entry then becomes a ResolvedDependencyV2 and is registered with the
 * resolution service, followed by a child link for every dependency of it that can be found in the
 * lock data.
 */
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.Models.PackageJson;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Yarn.DependencyProvider;

public sealed class YarnDependenciesProvider : IYarnDependenciesProvider
{
    private readonly IJsonFileParser                                     _jsonParser;
    private readonly IFileSystem                                         _fileSystem;
    private readonly IYarnLockStrategy                                   _yarnLockStrategy;
    private readonly IExtendedLogger                                     _logger;
    /// <summary>
    /// Obtained once in the constructor and used only when reading package.json.
    /// </summary>
    private readonly CancellationToken                                   _cancellationToken;


    public YarnDependenciesProvider(
        IJsonFileParser                                jsonParser,
        IFileSystem                                    fileSystem,
        IYarnLockStrategy                              yarnLockStrategy,
        IExtendedLogger                                logger,
        ICancellationTokenProvider                     cancellationTokenProvider)
    {
        _jsonParser                               = jsonParser;
        _fileSystem                               = fileSystem;
        _yarnLockStrategy                         = yarnLockStrategy;
        _logger                                   = logger;
        _cancellationToken                        = cancellationTokenProvider.GetScanCancellationToken();
    }

    /// <summary>
    /// The values of workspaceFiles are parsed as package.json text; their keys are never read.
    /// Marking must finish before CreateDependencies, because CreateDependency copies IsProd,
    /// IsDevelopment and IsDirect into each ResolvedDependencyV2 when it creates it.
    /// </summary>
    public async Task ParseYarnLockFile(IDependencyResolutionService dependencyResolutionService, string dirPath, IDictionary<string, string> workspaceFiles)
    {
        var lockDependencies = await GetDependenciesById(dirPath, workspaceFiles);
        CreateDependencies(dependencyResolutionService, lockDependencies);
    }

    private async Task<Dictionary<string, YarnPackageLockDependency>> GetDependenciesById(string dirPath, IDictionary<string, string> workspacesFiles)
    {
        Ensure.NotNullOrWhitespace(nameof(dirPath), dirPath);
        
        var filePath = _fileSystem.Path.Combine(dirPath, "yarn.lock");
        var dependencies = _yarnLockStrategy.ParseFile(filePath);
        var packageJsonFilePath   = _fileSystem.Path.Combine(dirPath, "package.json");
        var packageJson           = await _fileSystem.ReadFileAsync(packageJsonFilePath, _logger, _cancellationToken);
        var originalPackageJsonDto = _jsonParser.ParseString<PackageJsonDto>(packageJson);
        var (prodKeys, devKeys)    = GetPackageKeys(originalPackageJsonDto, workspacesFiles);
        // Prod marking comes first because MarkDevPackages skips entries that are already prod. If
        // the calls were swapped, a package declared both as a dependency and as a devDependency
        // would end up flagged development as well as prod.
        MarkProdPackages(prodKeys, dependencies);
        MarkDevPackages(devKeys, dependencies);
        return dependencies;
    }

    private (IReadOnlyCollection<string> productionPackages, IReadOnlyCollection<string> devPackages) GetPackageKeys(
        PackageJsonDto originalPackageJson,
        IDictionary<string, string> workspacesFiles)
    {
        // The sets merge duplicates, so a package declared in several workspaces gives one key per
        // distinct name and range.
        var prodKeys = new HashSet<string>();
        var devKeys  = new HashSet<string>();

        prodKeys.UnionWith(ConvertToPackageKeys(originalPackageJson.Dependencies));
        devKeys.UnionWith(ConvertToPackageKeys(originalPackageJson.DevDependencies));
        
        foreach (var (workspace, workspaceContent) in workspacesFiles)
        {
            var workspaceDto = _jsonParser.ParseString<PackageJsonDto>(workspaceContent);
            prodKeys.UnionWith(ConvertToPackageKeys(workspaceDto.Dependencies));
            devKeys.UnionWith(ConvertToPackageKeys(workspaceDto.DevDependencies));
        }

        return (prodKeys, devKeys);
    }
    
    /// <summary>
    /// Each entry becomes "name@range": "foo": "^1.2.0" becomes "foo@^1.2.0", the same form as one
    /// specifier in a lock key. A null map gives no keys.
    /// </summary>
    private static IEnumerable<string> ConvertToPackageKeys(Dictionary<string, string>? dependencies)
    {
        return dependencies.EmptyIfNull().Select(GeneratePackageKey).ToList();
    }
    
    /// <summary>
    /// Walks the lock graph depth first from the declared keys. Only the top call treats its keys
    /// as direct, and the recursion passes false for transitive entries. An entry that is already
    /// prod is not entered again, which stops the walk on cycles and shared subtrees, but a direct
    /// hit on it still sets IsDirect. A key with no lock entry is skipped, because FindLockEntry
    /// then returns a null key and a null value.
    /// </summary>
    private static void MarkProdPackages(IEnumerable<string> prodKeys, IReadOnlyDictionary<string, YarnPackageLockDependency> dependencies, bool isDirect = true)
    {
        foreach (var packageKey in prodKeys)
        {
            var (dependencyKey, dependency) = FindLockEntry(dependencies, packageKey);

            // The key check runs before dependency is read, so a missing entry never touches the
            // null value.
            if (isDirect && !string.IsNullOrWhiteSpace(dependencyKey) && dependency.IsProd)
                dependencies[dependencyKey].IsDirect = true;
            if (string.IsNullOrWhiteSpace(dependencyKey) || dependency.IsProd)
                continue;

            dependencies[dependencyKey].IsDirect = isDirect;
            dependencies[dependencyKey].IsProd   = true;

            MarkProdPackages(dependency.AllDependencies, dependencies, false);
        }
    }
    
    /// <summary>
    /// Works like MarkProdPackages, but it never enters an entry that is prod or already
    /// development, so dev marking cannot re-mark production packages. A direct dev hit sets
    /// IsDirect only on an entry that is development and not prod.
    /// </summary>
    private static void MarkDevPackages(IEnumerable<string> devKeys, IReadOnlyDictionary<string, YarnPackageLockDependency> dependencies, bool isDirect = true)
    {
        foreach (var packageKey in devKeys)
        {
            var (dependencyKey, dependency) = FindLockEntry(dependencies, packageKey);

            if (isDirect && !string.IsNullOrWhiteSpace(dependencyKey) && dependency.IsDevelopment && !dependency.IsProd)
                dependencies[dependencyKey].IsDirect = true;
            if (string.IsNullOrWhiteSpace(dependencyKey) || dependency.IsProd || dependency.IsDevelopment)
                continue;

            dependencies[dependencyKey].IsDirect      = isDirect;
            dependencies[dependencyKey].IsDevelopment = true;

            MarkDevPackages(dependency.AllDependencies, dependencies, false);
        }
    }

    /// <summary>
    /// A lock key like "lodash@^4.0.0, lodash@^4.17.0" lists each specifier, so it is split on ", "
    /// before matching; only the first matching entry is used, and none gives the default pair.
    /// </summary>
    public static KeyValuePair<string, YarnPackageLockDependency> FindLockEntry(
        IEnumerable<KeyValuePair<string, YarnPackageLockDependency>> lockEntries, string packageKey) =>
        lockEntries.FirstOrDefault(k => k.Key.Split(", ").Contains(packageKey));

    private static string GeneratePackageKey(KeyValuePair<string, string> package)
    {
        return package.Key + "@" + package.Value;
    }
    
    private void CreateDependencies(IDependencyResolutionService dependencyResolutionService, Dictionary<string, YarnPackageLockDependency> lockDependencies)
    {
        foreach (var (yarnDependencyKey, yarnDependencyValue) in lockDependencies)
        {
            AddDependency(lockDependencies, dependencyResolutionService, yarnDependencyValue, yarnDependencyKey);
        }
    }

    private void AddDependency(Dictionary<string, YarnPackageLockDependency> lockDependencies, IDependencyResolutionService dependencyResolutionService, YarnPackageLockDependency yarnDependencyValue, string yarnDependencyKey)
    {
        // A key whose first specifier has no '@' is not registered at all.
        if (!TryGetNameFromKey(yarnDependencyKey, out string name))
            return;

        string resolvedUrl = GetUrlFromResolved(yarnDependencyValue);

        ResolvedDependencyV2 dependency = CreateDependency(yarnDependencyValue, name, resolvedUrl, null);

        // This also appends each found child's name and version to dependency.Children, and it
        // happens before the parent is handed to the service.
        IEnumerable<ResolvedDependencyV2>? children = AddChildDependencies(dependency, yarnDependencyValue.AllDependencies, lockDependencies);

        dependencyResolutionService.AddDependency(dependency);

        // When AddChildDependencies returns null, the parent is registered with no child links.
        foreach (ResolvedDependencyV2 child in children.EmptyIfNull())
        {
            dependencyResolutionService.AddChildDependency(dependency, child);
        }
    }

    /// <summary>
    /// Keeps the part of Resolved before the first '#', which drops any hash fragment. A null
    /// Resolved gives an empty string.
    /// </summary>
    private string GetUrlFromResolved(YarnPackageLockDependency yarnDependencyValue)
    {
        string resolvedUrl = string.Empty;
        if (yarnDependencyValue.Resolved != null) resolvedUrl = yarnDependencyValue.Resolved.Split('#').First();

        return resolvedUrl;
    }

    /// <summary>
    /// For each specifier of the parent, this finds the lock entry, builds a ResolvedDependencyV2
    /// for it whose children are its own dependencies as ChildDependencyIds, and records the child
    /// on parent.Children. A specifier with no lock entry is skipped. A found entry whose name
    /// cannot be parsed returns null and discards the children built so far, but the entries
    /// already added to parent.Children stay.
    /// </summary>
    private IEnumerable<ResolvedDependencyV2>? AddChildDependencies(
        ResolvedDependencyV2                            parent,
        IEnumerable<string>?                            valueDependencies,
        Dictionary<string, YarnPackageLockDependency>   lockDependencies)
    {
        List<ResolvedDependencyV2> children = [];


        foreach (string dep in valueDependencies.EmptyIfNull())
        {
            (var childLockKey, string? childName) = SearchLockDependencies(lockDependencies, dep);
            
            if (string.IsNullOrEmpty(childLockKey))
                continue;
            
            if (string.IsNullOrEmpty(childName))
                return null;

            YarnPackageLockDependency lockDependency = lockDependencies[childLockKey];
            string resolvedUrl = GetUrlFromResolved(lockDependency);
            
            // Select is deferred, so the grandchild lookups and the warning run each time the
            // sequence is enumerated, not here. The Where drops grandchildren that were not found.
            var dependencyChildren = lockDependency.AllDependencies?
                .Select(
                    grandchildSpecifier =>
                    {
                        (var grandchildLockKey, string? grandchildName) = SearchLockDependencies(lockDependencies, grandchildSpecifier);

                        if (string.IsNullOrEmpty(grandchildLockKey))
                        {
                            _logger.Warning("Not found yarn dependency named " + grandchildSpecifier);
                            return null;
                        }

                        string childVersion = lockDependencies[grandchildLockKey].Version;

                        return new ChildDependencyId(grandchildName, childVersion);
                    })
                .Where(d => d != null);

            // childName comes from the specifier, not from the lock key it resolved to.
            children.Add(CreateDependency(lockDependency, childName, resolvedUrl, dependencyChildren));
            
            
            parent.Children.Add(new ChildDependencyId(childName, lockDependency.Version));
        }

        return children;
    }
    
    /// <summary>
    /// Copies NodeId, Version and the marking flags from the lock entry and puts the trimmed
    /// resolved URL in the additional data. The remaining positional arguments are fixed literals.
    /// </summary>
    private static ResolvedDependencyV2 CreateDependency(YarnPackageLockDependency yarnDependencyValue, string name, string resolvedUrl, IEnumerable<ChildDependencyId>? dependenciesDependencies)
    {
        return new ResolvedDependencyV2(yarnDependencyValue.NodeId, name, yarnDependencyValue.Version,
            yarnDependencyValue.IsDirect,
            yarnDependencyValue.IsDevelopment,
            ResolvingModuleType.Yarn,
            false,
            false,
            new ResolvedDependencyAdditionalData {ResolvedUrl = resolvedUrl},
            dependenciesDependencies,
            null,
            false,
            false
        );
    }

    /// <summary>
    /// Tries an exact specifier match first, so "foo@^1.2.0" matches the key "foo@^1.0.0,
    /// foo@^1.2.0". If that fails, it takes the first key that starts with "foo@", whatever its
    /// range. The name is returned even when no key is found, and it is empty when dep has no '@'.
    /// </summary>
    private static (string, string?) SearchLockDependencies(Dictionary<string, YarnPackageLockDependency> lockDependencies, string dep)
    {
        var value = lockDependencies.Keys.FirstOrDefault(k => k.Split(", ").Contains(dep));
        if (TryGetNameFromKey(dep, out var name) && string.IsNullOrEmpty(value))
        {
            value = lockDependencies.Keys.FirstOrDefault(a => a.StartsWith(name + "@"));
        }

        return (value, name);
    }

    private static bool TryGetNameFromKey(string yarnDependencyKey, out string name)
    {
        var matchDependencyKey = Regex.Match(
            yarnDependencyKey.Split(", ").First(),
            "(?<package>.*)@(?<version>.*)",
            RegexOptions.Compiled);
        name = matchDependencyKey.Groups["package"].Value;

        return matchDependencyKey.Success;
    }
}
