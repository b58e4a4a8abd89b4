/*
 * Fetches a git-hosted Carthage dependency and reads its manifests. The repository is cloned into
 * a new folder under the user's temp path and registered with the disposable-folder tracker. It is
 * then checked out at the package's version or a fallback branch. The Cartfile variants at the
 * root of that commit are returned as manifest files whose lines are read lazily, and any failure
 * is logged as a warning and rethrown.
 */
using LibGit2Sharp;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Carthage.DTO;
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.Extensions;
using Peldera.SourceResolver.Carthage.PackageDownloader.GitServices;
using Peldera.SourceResolver.Carthage.Providers;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.Carthage.PackageDownloader.PackageServices;

public sealed class CarthageGitPackageService : ICarthageGitPackageService
{
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly IGitRepositoryService _gitRepository;
    private readonly ICarthageDisposableFolder _carthageDisposableFolder;
    private readonly IUserContext _userContext;

    /// <summary>
    /// Top-level tree entry names must match these exactly, with case.
    /// </summary>
    private readonly ISet<string> _manifestFileNames = new HashSet<string>
    {
        "Cartfile.private",
        "Cartfile.resolved",
        "Cartfile"
    };

    /// <summary>
    /// Local branches are matched with case; the same names with an "origin/" prefix are matched
    /// ignoring case.
    /// </summary>
    private readonly ISet<string> _mainBranches = new HashSet<string>
    {
        "main",
        "master"
    };

    public CarthageGitPackageService(
        IGitRepositoryService gitRepository,
        ICarthageDisposableFolder carthageDisposableFolder,
        IUserContextProvider userContextProvider,
        IExtendedLogger logger,
        IFileSystem fileSystem)
    {
        _gitRepository = gitRepository;
        _carthageDisposableFolder = carthageDisposableFolder;
        // The user context is read once here and reused for temp paths and "~" resolution.
        _userContext = userContextProvider.GetUserContext();
        _logger = logger;
        _fileSystem = fileSystem;
    }

    public Task<IEnumerable<CarthageManifestFile>> CollectGitRepositoryInformationFromPackageReference(CarthagePackage package, string remoteUrl)
    {
        // Only the version string of the constraint is used; the quotes are trimmed, so "\"1.2\""
        // checks out "1.2".
        var (_, version) = package.VersionConstraint;
        var cleanVersion = version.Trim('"');

        var temp = Guid.NewGuid().ToString();
        var temporaryDirectory = _userContext.GetUserTempPath();
        // A GUID name gives each clone its own folder, such as "<guid>.git" under the temp path.
        var localClonedRepositoryPath = _fileSystem.Path.Combine(temporaryDirectory, $"{temp}.git");
        var results = new List<CarthageManifestFile>();

        try
        {
            var repositoryLocation = package.GetGitRepositoryLocation(_userContext, remoteUrl);
            if (string.IsNullOrEmpty(repositoryLocation))
                throw new Exception("Unable to resolve git repository");

            _gitRepository.Clone(repositoryLocation, localClonedRepositoryPath);

            using (var repo = _gitRepository.Repository(localClonedRepositoryPath))
            {
                // The folder is registered only after the clone has been opened, so a failed clone
                // is never registered.
                _carthageDisposableFolder.AddFolder(localClonedRepositoryPath);
                var checkedOutBranch = ManageRepositoryVersion(repo, cleanVersion);
                // Tree lists only the commit's root entries, so manifests in subfolders are not
                // found; the blob check skips directories that carry a manifest name.
                var items = _gitRepository.Lookup<Commit>(repo, checkedOutBranch.Reference.TargetIdentifier).Tree
                    .Where(a => _manifestFileNames.Contains(a.Name) && a.TargetType == TreeEntryTargetType.Blob);

                foreach (var item in items)
                {
                    // The blob is copied into memory because the returned lines are read lazily,
                    // after the blob stream and the repository have been disposed.
                    var buffer = new MemoryStream();
                    using (var blobStream = ((Blob)item.Target).GetContentStream())
                        blobStream.CopyTo(buffer);
                    buffer.Position = 0;
                    var file = GetContentLines(buffer);
                    results.Add(new CarthageManifestFile(item.Name.ToCarthagePackageOrigin(), ManifestOrigin.Git, item.Path, file));
                }
            }
        }
        catch (Exception e)
        {
            _logger.Warning("CollectGitRepositoryInformationFromPackageReference failed", e, null);
            throw;
        }

        // All the work is synchronous, and the result is wrapped in a task that has already
        // completed.
        return Task.FromResult<IEnumerable<CarthageManifestFile>>(results);
    }

    /// <summary>
    /// Tries these in order: the version as given, then the version with its leading "v" toggled
    /// ("v1.2" becomes "1.2" and "1.2" becomes "v1.2"), then "origin/" plus the version. After that
    /// it tries a local main or master branch, a remote origin/main or origin/master, and at last
    /// the first branch. Returns null if every attempt fails.
    /// </summary>
    private Branch ManageRepositoryVersion(IRepository repository, string version)
    {
        Branch checkedOutBranch = null;

        if (!string.IsNullOrWhiteSpace(version))
        {
            checkedOutBranch = CheckoutRepository(repository, version);

            if (checkedOutBranch == null)
                checkedOutBranch = version.StartsWith("v", StringComparison.OrdinalIgnoreCase)
                    ? CheckoutRepository(repository, version[1..])
                    : CheckoutRepository(repository, $"v{version}");

            if (checkedOutBranch == null) checkedOutBranch = CheckoutRepository(repository, $"origin/{version}");
        }

        if (checkedOutBranch == null)
        {
            checkedOutBranch = repository.Branches.FirstOrDefault(a => _mainBranches.Contains(a.FriendlyName));
            checkedOutBranch = checkedOutBranch != null ? CheckoutRepository(repository, checkedOutBranch.FriendlyName) : null;
        }

        if (checkedOutBranch == null)
        {
            checkedOutBranch = repository.Branches.FirstOrDefault(x => _mainBranches.Select(a => $"origin/{a}").Contains(x.FriendlyName, StringComparer.OrdinalIgnoreCase));
            checkedOutBranch = checkedOutBranch != null ? CheckoutRepository(repository, checkedOutBranch.FriendlyName) : null;
        }

        if (checkedOutBranch == null)
        {
            checkedOutBranch = repository.Branches.FirstOrDefault();
            checkedOutBranch = CheckoutRepository(repository, checkedOutBranch?.FriendlyName);
        }

        return checkedOutBranch;
    }

    /// <summary>
    /// Any checkout exception is logged at info level and turned into null, which lets
    /// ManageRepositoryVersion move on to its next candidate.
    /// </summary>
    private Branch? CheckoutRepository(IRepository repository, string version)
    {
        Branch? checkedOutBranch = null;

        try
        {
            checkedOutBranch = _gitRepository.Checkout(repository, version);
        }
        catch (Exception e)
        {
            _logger.Info("Failed to checkout repository " + e.Message);
        }

        return checkedOutBranch;
    }


    /// <summary>
    /// Skips blank and whitespace-only lines, and disposes the stream once enumeration ends.
    /// </summary>
    private static async IAsyncEnumerable<string> GetContentLines(Stream stream)
    {
        using var reader = new StreamReader(stream);
        while (!reader.EndOfStream)
        {
            var line = await reader.ReadLineAsync();
            if (string.IsNullOrWhiteSpace(line))
                continue;

            yield return line;
        }
    }
}
