/*
 * Builds the dependency graph of a Carthage project. HierarchyBuilder parses the root Cartfile
 * text into packages and walks each one recursively. Each package becomes a ResolvedDependencyV2,
 * which is deduplicated by repository type and URL, registered with the resolution service and
 * linked to its parent. Its own manifest is read from the Carthage/Checkouts folder when it is
 * already on disk, or is fetched through the downloader otherwise. The resolution service is
 * stored per call and used by every step. Temporary folders are disposed once the whole tree is
 * done.
 */
using Peldera.Logging.Abstractions.Interfaces;
using System.IO.Abstractions;
using System.Collections.Concurrent;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Carthage.Providers;
using Peldera.SourceResolver.Carthage.DTO.VersionConstraint;
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.PackageDownloader.PackageServices;
using Peldera.SourceResolver.Carthage.Extensions;
using Peldera.SourceResolver.Carthage.DTO;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Carthage.Services;

public sealed class CarthageHierarchyBuilder:ICarthageHierarchyBuilder
{
    private readonly ICarthagePackageDownloaderService _packageDownloader;
    private readonly ICarthageBinaryPackageService _carthageBinaryPackageService;
    private readonly ICarthageDisposableFolder _carthageDisposableFolder;
    /// <summary>
    /// Assigned at the start of each HierarchyBuilder call. Every private method uses it, so none
    /// of them may run before that assignment.
    /// </summary>
    private IDependencyResolutionService _dependencyResolutionService = default!;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    /// <summary>
    /// Taken once at construction from the provider and used for all Cartfile reads.
    /// </summary>
    private readonly CancellationToken _cancellationToken;
    
    private static string Cartfile => "Cartfile";
    private static string CartfileResolved => "Cartfile.resolved";
    private static string CartfilePrivate => "Cartfile.private";
    /// <summary>
    /// Keyed by "RepositoryType:url". It is never cleared, so later calls on the same instance
    /// reuse nodes created earlier.
    /// </summary>
    private readonly IDictionary<string , ResolvedDependencyV2> _resolvedDeps = new ConcurrentDictionary<string, ResolvedDependencyV2>();

    public CarthageHierarchyBuilder(ICarthagePackageDownloaderService packageDownloader,
        ICarthageBinaryPackageService carthageBinaryPackageService,
        ICarthageDisposableFolder carthageDisposableFolder,
        IExtendedLogger logger,
        IFileSystem fileSystem,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _packageDownloader = packageDownloader;
        _carthageBinaryPackageService = carthageBinaryPackageService;
        _carthageDisposableFolder = carthageDisposableFolder;
        _logger = logger;
        _fileSystem = fileSystem;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }
    
    /// <summary>
    /// Whitespace-only or null content does nothing, not even folder disposal. Otherwise the
    /// folders held by the disposable-folder service are disposed after the whole tree has been
    /// processed.
    /// </summary>
    public async Task HierarchyBuilder(
        IDependencyResolutionService dependencyResolutionService,
        CarthageProjectFilesContent projectFilesContent)
    {
        _dependencyResolutionService = dependencyResolutionService;
        
        var projectPath = projectFilesContent.ProjectPath;
        var cartfileContent = projectFilesContent.CartfileContent;
        var isPrivate = projectFilesContent.IsPrivate;
        
        if (!string.IsNullOrWhiteSpace(cartfileContent))
        {
            await ProcessManifestFile(projectPath, cartfileContent, Cartfile, isPrivate);
            _carthageDisposableFolder.DisposeAll();
        }
    }

    /// <summary>
    /// A relative path joined with the platform separator, for example Carthage/Checkouts on Unix.
    /// </summary>
    private static string CarthageCheckouts { get; } = Path.Combine("Carthage", "Checkouts");
    
    private bool PackageAlreadyDownloaded(string projectPath, CarthagePackage package, out string downloadedPath)
    {
        // The package's checkout is expected at projectPath/Carthage/Checkouts/FolderPath(); it
        // counts as downloaded only when that folder exists.
        downloadedPath = _fileSystem.Path.Combine(projectPath, CarthageCheckouts, package.FolderPath());
        return _fileSystem.Directory.Exists(downloadedPath);
    }
    
    private async Task<CarthageProjectFilesContent> GetTransitiveProjectFilesContent(string localPath)
    {
        var (cartfileContent, isPrivate) = await GetRelevantCartfileContent(localPath);
        return new CarthageProjectFilesContent(localPath, cartfileContent, isPrivate);
    }
    
    /// <summary>
    /// Picks a single manifest in priority order: Cartfile.resolved, then Cartfile, then
    /// Cartfile.private. Only the last sets isPrivate. A missing folder gives default, meaning null
    /// content, and a folder with none of the files gives an empty string.
    /// </summary>
    private async Task<(string cartfileContent, bool isPrivate)> GetRelevantCartfileContent(string localPath)
    {
        if (!_fileSystem.Directory.Exists(localPath))
            return default;
        
        var cartfileResolvedPath = _fileSystem.Path.Combine(localPath, CartfileResolved);
        var cartfilePath = _fileSystem.Path.Combine(localPath, Cartfile);
        var cartfilePrivatePath = _fileSystem.Path.Combine(localPath, CartfilePrivate);
            
        if (_fileSystem.File.Exists(cartfileResolvedPath))
        {
            return await ReadFile(cartfileResolvedPath, false);
        }

        if (_fileSystem.File.Exists(cartfilePath))
        {
            return await ReadFile(cartfilePath, false);
        }
        
        if (_fileSystem.File.Exists(cartfilePrivatePath))
        {
            return await ReadFile(cartfilePrivatePath, true);
        }

        return (string.Empty, false);

        // On an IOException the content is empty and not private. The logged path has localPath
        // removed, so only the relative file name shows.
        async Task<(string cartfileContent, bool isPrivate)> ReadFile(string localFilePath, bool isPrivate)
        {
            try
            {
                var content = await _fileSystem.ReadFileAsync(localFilePath, _logger, _cancellationToken);
                return (content, isPrivate);
            }
            catch (IOException ex)
            {
                _logger.Info($"Could not read file {localFilePath.Replace(localPath, "")}", GetNormalizedMessage(ex));
                return (string.Empty, false);
            } 
        }
    }
    
    /// <summary>
    /// Whichever file supplied the content, it is parsed under the Cartfile name, and empty or null
    /// content yields no manifests.
    /// </summary>
    private static IEnumerable<CarthageManifestFile> GetLocalFilesManifest(CarthageProjectFilesContent filesContent)
    {
        var entries = new Dictionary<string, string>();

        if (!string.IsNullOrEmpty(filesContent.CartfileContent))
        {
            entries[Cartfile] = filesContent.CartfileContent;
        }

        return entries.Select(entry =>
            entry.Value.ToCarthagePackageManifestFile(
                entry.Key.ToCarthagePackageOrigin(), 
                ManifestOrigin.FileSystem,
                entry.Key)
        );
    }
    
    /// <summary>
    /// Packages are processed one by one, and a failure in one package does not stop the others. A
    /// failure sets the status to FailedToResolve unless the status is already PartialResults,
    /// which is kept.
    /// </summary>
    private async Task ProcessManifestFile(
        string projectPath, string cartfileContent, string filename, bool isPrivate)
    {
        // The module type is set before any dependency is added.
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Carthage);
        var packages = cartfileContent.ToCarthagePackageManifestFile(
            filename.ToCarthagePackageOrigin(isPrivate), ManifestOrigin.FileSystem, filename
            ).ToList();
        
        foreach (var package in packages)
        {
            try
            {
                await RecursiveBuildDependenciesTree(package, projectPath);
            }
            catch (Exception ex)
            {
                _logger.Info($"Failed to build dependencies for the package '{package.Url}'", GetNormalizedMessage(ex));
                if (_dependencyResolutionService.GetDependencyResolverStatus() !=
                    DependencyResolverStatus.PartialResults)
                {
                    _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
                }
            }
        }
    }

    private async Task RecursiveBuildDependenciesTree(CarthagePackage package, string projectPath, ResolvedDependencyV2? parent = null)
    {
        // A package is direct only when it has no parent, and it counts as development when it
        // came from the private Cartfile.
        var isDirect = parent is null;
        var isDevelopment = package.Origin == PackageOrigin.Private;
        
        try
        {
            var dependency = await ToResolvedDependencyV2(package, isDirect, isDevelopment);
            
            // For GitHub packages the constraint version is replaced by the downloader's release
            // version. If that lookup fails, only a debug message is logged and the constraint
            // version stays.
            if (package.RepositoryType == PackageRepositoryType.Github && dependency is not null)
            {
                try
                {
                    dependency.Id.Version = await _packageDownloader.GetReleaseVersion(package);
                }
                catch (Exception e)
                {
                    _logger.Debug($"Failed to acquire version for the package '{package}'", GetNormalizedMessage(e));
                }
            }
            
            // If a package with the same type and URL was seen before, its earlier node is reused,
            // so the graph holds one node per package and the node just built is dropped.
            if (TryGetEquivalentDependency(package, out var resolvedDependency))
            {
                dependency = resolvedDependency;
            }
            else
            {
                AddResolvedDependency(package, dependency);
            }
            
            // Called for reused nodes too, so the service may receive the same node more than
            // once.
            _dependencyResolutionService.AddDependency(dependency);
            
            if (!isDirect)
            {
                _dependencyResolutionService.AddChildDependency(parent, dependency);
            }
            
            if (package.RepositoryType is PackageRepositoryType.Github or PackageRepositoryType.Git &&
                !package.Url.Trim('"').StartsWith("https://github.com/"))
            {
                _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            }
            
            var packageDependencies = await GetManifestDependencies(package, projectPath);
            // Children are followed only when the current package produced a node to attach them
            // to.
            foreach (var dep in packageDependencies.SelectMany(f => f))
            {
                if (dependency is not null)
                {
                    try
                    {
                        var depUrl = dep.Url.Trim('"','\'');
                        var folderOffset = 1 + depUrl.LastIndexOf('/');
                        var folderName = depUrl.Substring(folderOffset, depUrl.Length - folderOffset);
                        var path = _fileSystem.Path.Combine(projectPath, CarthageCheckouts, folderName);
                        await RecursiveBuildDependenciesTree(dep, path, dependency);
                    }
                    catch (Exception)
                    {
                        _logger.Info($"Failed to resolve dependency for the {dependency.Id}");
                        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
                    }
                }
            }
        }
        catch (Exception e)
        {
            var message = GetNormalizedMessage(e);
            _logger.Info($"Failed to resolve the dependency for the package '{package.Url}'", message);
        }
    }

    /// <summary>
    /// Rate-limit errors are replaced with advice to set a token, and every other message is passed
    /// through unchanged.
    /// </summary>
    private static string GetNormalizedMessage(Exception ex)
    {
        var message = ex.Message;
        
        if (message.Contains("API rate limit exceeded"))
            message =
                "Github API rate exceeded, set the 'GithubToken' environment variable to improve dependency resolution. Token can be obtained at https://github.com/settings/tokens.";
        return message;
    }
    
    private async Task<IEnumerable<CarthageManifestFile>> GetManifestDependencies(CarthagePackage package, 
        string projectPath)
    {
        // An existing checkout on disk is preferred, and the downloader is used only when no
        // checkout folder exists.
        if (PackageAlreadyDownloaded(projectPath, package, out var downloadedPath))
        {
            var filesContent = await GetTransitiveProjectFilesContent(downloadedPath);
            return GetLocalFilesManifest(filesContent);
        }

        return await _packageDownloader.CollectInformationFromPackageReference(
            package, projectPath);
    }
    
    private async Task<ResolvedDependencyV2?> ToResolvedDependencyV2(CarthagePackage package, 
        bool isDirect, bool isDevelopment)
    {
        // The version starts as the constraint's version text. For AnyVersion it is replaced by
        // ResolvedVersionTag, and its quotes are always stripped.
        var (_, version) = package.VersionConstraint;
        
        if (package.VersionConstraint is AnyVersion)
        {
            version = ResolvedVersionTag(package);
        }
        
        version = version.Trim('"');
        
        var url = await ToResolvedUrl(package);
        url = url.Trim('"');
        
        // GitHub names have '/' replaced by ':', for example owner/repo becomes owner:repo.
        if (!string.IsNullOrWhiteSpace(url) && package.RepositoryType == PackageRepositoryType.Github)
        {
            url = url.Replace('/', ':');
        }
        
        // When the binary lookup returns nothing, the package's own list URL is used as the name
        // instead.
        if (string.IsNullOrEmpty(url))
        {
            url = package.Url.Trim('"');
        }
        
        // Each call creates a fresh node id, so equal packages are matched only through
        // _resolvedDeps.
        return CreateCarthage(Guid.NewGuid(), url, version, isDirect, isDevelopment);
    }
    
    private static string ResolvedVersionTag(CarthagePackage package)
    {
        // AtLeast maps to "latest", and every other constraint keeps its own version text.
        var (constraint, version) = package.VersionConstraint;
        
        return constraint switch
        {
            PackageVersionConstraint.AtLeast => "latest",
            _ => version
        };
    }
    
    private static ResolvedDependencyV2 CreateCarthage(Guid nodeId, string name, string version, bool isDirect,
        bool isDevelopment)
    {
        return new ResolvedDependencyV2(nodeId, name, version, isDirect, isDevelopment,
            ResolvingModuleType.Carthage, false);
    }
    
    private async Task<string> ToResolvedUrl(CarthagePackage package)
    {
        var (_, version) = package.VersionConstraint;
        
        // Only binary packages cost a network call. Every other type returns the URL as written,
        // quotes included, and the caller trims them.
        return package.RepositoryType switch
        {
            PackageRepositoryType.Binary => 
                await _carthageBinaryPackageService.GetUrlForVersion(package.Url, version),
            PackageRepositoryType.Github => 
                package.Url,
            PackageRepositoryType.Git => 
                package.Url,
            PackageRepositoryType.Unknown => 
                package.Url,
            _ => package.Url
        };
    }

    private static string GetPackageGenericIdentifier(CarthagePackage package)
    {
        // For example Github:owner/repo. Quotes are trimmed, so quoted and unquoted forms of a URL
        // give the same key.
        return $"{package.RepositoryType}:{package.Url.Trim('"')}";
    }
    
    private bool TryGetEquivalentDependency(CarthagePackage package, out ResolvedDependencyV2 dependency)
    {
        return _resolvedDeps.TryGetValue(GetPackageGenericIdentifier(package), out dependency);
    }

    private void AddResolvedDependency(CarthagePackage package, ResolvedDependencyV2 dependency)
    {
        var id = GetPackageGenericIdentifier(package);
        _resolvedDeps[id] = dependency;
    }
}
