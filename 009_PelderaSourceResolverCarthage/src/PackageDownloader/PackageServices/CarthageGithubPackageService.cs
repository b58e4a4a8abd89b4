/*
 * Resolves a Carthage package's version constraint to a GitHub reference (a commit hash, release
 * tag, tag or branch) and loads the Cartfile manifests stored at that reference.
 * CollectGithubRepositoryInformationFromPackageReference first calls GetReleaseTagForPackage, then
 * looks up the repository id and asks the cache handler for data under that id and reference. On a
 * miss it lists the repository root, keeps the manifest names, downloads each file and writes
 * everything back to the cache. Every GitHub call takes a client from the balancer and then
 * reports that client back with the current UTC time. Repository ids, releases, branches and tags
 * are memoized per instance with no expiration options.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Peldera.SourceResolver.Carthage.Cache;
using Peldera.SourceResolver.Carthage.DTO;
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.Extensions;
using Peldera.SourceResolver.GitHubClientBalancer;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Microsoft.Extensions.Caching.Memory;
using Octokit;
using Octokit.Internal;

namespace Peldera.SourceResolver.Carthage.PackageDownloader.PackageServices;

public sealed class CarthageGithubPackageService : ICarthageGithubPackageService
{
    private readonly IClientProxyService _clientProxy;
    private readonly IClientBalancer<GithubServiceClient> _clientBalancer;
    private readonly ICarthageCacheHandler _cacheHandler;
    /// <summary>
    /// Keyed by "owner/name"; the three caches below are keyed by the repository id as a string.
    /// </summary>
    private readonly MemoryCache _repositoryIds = new(new MemoryCacheOptions());
    private readonly MemoryCache _releasesCache = new(new MemoryCacheOptions());
    private readonly MemoryCache _branchesCache = new(new MemoryCacheOptions());
    private readonly MemoryCache _tagsCache = new(new MemoryCacheOptions());
    /// <summary>
    /// Compared by exact, case-sensitive name against entries in the repository root only.
    /// </summary>
    private readonly ISet<string> _manifestFileNames = new HashSet<string> { "Cartfile.private", "Cartfile.resolved", "Cartfile" };
    /// <summary>
    /// Only the start is anchored, so a string matches when it begins with 32 or more hex
    /// characters, such as a 40-character SHA-1.
    /// </summary>
    private readonly Regex _isHashChecker = new("^[a-fA-F0-9]{32,256}", RegexOptions.Compiled);
    /// <summary>
    /// Accepts "1", "1.2" or "1.2.3", optionally followed by - or + plus exactly one letter and
    /// optional digits, so "1.2-b3" matches but "1.2-beta" does not. For "1.2.3" the groups are
    /// version "1.2.3", major "1", minor "2.3" and build ".3".
    /// </summary>
    private readonly Regex _isVersionNumberChecker = new(@"^(?<version>(?<major>\d+)(\.(?<minor>\d+(?<build>\.\d+)?)?)?)([-+][a-zA-Z](\d+(\.\d+)?)?)?$", RegexOptions.Compiled);

    public CarthageGithubPackageService
    (
        IClientProxyService clientProxy,
        IClientBalancer<GithubServiceClient> clientBalancer,
        ICarthageCacheHandler cacheHandler
    )
    {
        _clientProxy = clientProxy;
        _clientBalancer = clientBalancer;
        // _clientProxy must be assigned before this line, because GetConnection reads it to build
        // the clients.
        _clientBalancer.CreateClients(GetConnection());
        _cacheHandler = cacheHandler;
    }

    public async Task<IEnumerable<CarthageManifestFile>> CollectGithubRepositoryInformationFromPackageReference(CarthagePackage package, string localBasePath)
    {
        (string user, string repo) = GetRepositoryNameParts(package.Url);
        // The reference is resolved first because it is part of the cache key used below.
        string reference = await GetReleaseTagForPackage(package);
        long id = await GetGithubRepositoryId(user, repo);

        // Check if there is existing cache for specific release and repo
        CarthageCacheDto? dataFromCache = await _cacheHandler.GetData(id, reference);
        // On a miss this is a lazy query over the already fetched list, so it runs again when
        // PutData enumerates it.
        IEnumerable<RepositoryContentDto> contentsDto = dataFromCache != null ? dataFromCache.Contents : (await GetAllReferencesByRefFromRepository(id, reference))
            .Where(repositoryContent => _manifestFileNames.Contains(repositoryContent.Name))
            .Select(content => new RepositoryContentDto(content.Name, content.Path));

        var manifests = new List<CarthageManifestFile>();
        var rawContentsForCache = new Dictionary<string, byte[]>();
        foreach (RepositoryContentDto content in contentsDto)
        {
            // A cached entry whose path is absent from RawContents still triggers a download, but
            // that data is not written back, since PutData runs only on a full miss.
            byte[] rawData = dataFromCache != null && dataFromCache.RawContents.TryGetValue(content.Path ?? "", out byte[]? existingData) ? existingData : await GetRawContentByRefFromRepository(user, repo, content.Path, reference);
            IAsyncEnumerable<string> lines = ConvertBytesToLines(rawData);
            // TryAdd keeps the first bytes for a duplicate path, and a null path is stored under
            // "".
            rawContentsForCache.TryAdd(content.Path ?? "", rawData);
            manifests.Add(ToGithubManifestFile(content.Name, content.Path, lines));
        }

        // Store new data to cache
        if (dataFromCache == null)
        {
            await _cacheHandler.PutData(id, reference, contentsDto, rawContentsForCache);
        }

        return manifests;
    }

    /// <summary>
    /// Tries, in order: newest release for an empty constraint, a hash, an exact release tag, the
    /// lowest release at or above a numeric version, a branch, a tag prefix, then the final
    /// fallbacks.
    /// </summary>
    public async Task<string> GetReleaseTagForPackage(CarthagePackage package)
    {
        (PackageVersionConstraint _, string originalCommitHash) = package.VersionConstraint;
        // Surrounding quotes are dropped, e.g. "\"1.2\"" becomes 1.2.
        string commitHash = originalCommitHash.Trim('\"');
        if (package.RepositoryType != PackageRepositoryType.Github)
        {
            return commitHash;
        }

        // Both this "v"-prefixed form and the unprefixed original are tried when matching, e.g.
        // constraint 2.0 finds tag "v2.0" or "2.0".
        if (IsNumericVersion(commitHash))
        {
            commitHash = "v" + commitHash;
        }

        // Fetched again without caching, because the default branch is needed for the final
        // fallback.
        Repository repository = await GetRepository(package);
        long repositoryId = repository.Id;
        IReadOnlyList<Release> allReleases = await GetAllReleasesFromRepository(repositoryId);
        // PublishedAt is nullable, and null values sort last in this descending order.
        var allReleasesDescendingOrdered = allReleases.OrderByDescending(release => release.PublishedAt)
            .ToImmutableList();
        // Tags are sorted by numeric version, newest first; names that do not parse as a version
        // come last, ordered by name.
        var allTagsDescendingOrdered = (await GetAllTagsFromRepository(repositoryId)).OrderByDescending(t => Version.TryParse(t.Name.TrimStart('v'), out Version? tagVersion) ? tagVersion : null)
            .ThenByDescending(t => t.Name)
            .ToImmutableList();

        // With an empty constraint and no releases, no later step matches until the tag prefix
        // step, where every tag starts with "" and the first tag in version order is returned.
        if (string.IsNullOrEmpty(originalCommitHash) && !allReleasesDescendingOrdered.IsEmpty)
        {
            return allReleasesDescendingOrdered[0].TagName;
        }

        // A hash is returned as is, without checking that it exists in the repository.
        if (TryGetReleaseTagFromHash(commitHash, out string? releaseTagForPackage))
        {
            return releaseTagForPackage;
        }

        Release? commitReleasesByTag = allReleasesDescendingOrdered.FirstOrDefault(release => release.TagName == commitHash || release.TagName == originalCommitHash.Trim('\"'));
        if (commitReleasesByTag != null)
        {
            return commitReleasesByTag.TagName;
        }

        // Only reached when no release tag equals the constraint exactly.
        if (TryGetReleaseTagInBetweenExistingVersions(originalCommitHash, allReleasesDescendingOrdered, out string tagName))
        {
            return tagName;
        }

        IReadOnlyList<Branch> allBranches = await GetAllBranchesFromRepository(repositoryId);
        Branch? currentBranch = allBranches.FirstOrDefault(currentBranch => currentBranch.Name == commitHash.Trim('\"'));
        if (currentBranch != null)
        {
            // With releases present, the branch head SHA is returned as the reference when it
            // looks like a hash; otherwise resolution continues past the branch.
            if (allReleasesDescendingOrdered.Count > 0 && TryGetReleaseTagFromHash(currentBranch.Commit.Sha, out string? releaseTag))
            {
                return releaseTag;
            }

            // Without releases the branch name itself is returned, whether or not the repository
            // has tags.
            if (allReleasesDescendingOrdered.IsEmpty)
            {
                return currentBranch.Name;
            }
        }

        // Because tags are in descending version order, a prefix such as "1.2" picks the highest
        // matching tag, e.g. 1.2.5 before 1.2.1.
        RepositoryTag? tag = allTagsDescendingOrdered.FirstOrDefault(tag => tag.Name.StartsWith(commitHash) || tag.Name.StartsWith(originalCommitHash.Trim('\"')));
        if (tag != null)
        {
            return tag.Name;
        }

        // Final fallback order: newest release, then the first tag in descending version
        // order, then the repository's default branch, then "master". This makes an unmatched
        // constraint always resolve to some reference instead of failing.
        return allReleasesDescendingOrdered.Count > 0 ? allReleasesDescendingOrdered[0].TagName : (allTagsDescendingOrdered.Count > 0 ? allTagsDescendingOrdered[0].Name : (!string.IsNullOrWhiteSpace(repository.DefaultBranch) ? repository.DefaultBranch : "master"));
    }

    private IHttpClient GetConnection()
    {
        var clientHandler = new HttpClientHandler
        {
            Proxy = _clientProxy.GetClientProxy()
        };
        // The factory returns the same handler instance on every call, so every client built from
        // it uses the same proxy.
        return new HttpClientAdapter(() => clientHandler);
    }

    private CarthageManifestFile ToGithubManifestFile(string contentName, string contentPath, IAsyncEnumerable<string> contentLines)
    {
        return new CarthageManifestFile(contentName.ToCarthagePackageOrigin(), ManifestOrigin.Github, contentPath, contentLines);
    }

    private async Task<long> GetGithubRepositoryId(string owner, string name)
    {
        string repoPath = owner + "/" + name;
        if (_repositoryIds.TryGetValue(repoPath, out long id))
        {
            return id;
        }

        GithubServiceClient client = _clientBalancer.GetClient();
        Repository result = await client.Client.Repository.Get(owner, name);
        // Records the use time of this client with the balancer.
        _clientBalancer.UpdateClient(client.Id, DateTime.UtcNow);

        long repositoryId = result.Id;
        _repositoryIds.Set(repoPath, repositoryId);
        return repositoryId;
    }

    public bool IsHash(string maybeHash) => _isHashChecker.IsMatch(maybeHash);

    private bool IsNumericVersion(string maybeNumeric) => _isVersionNumberChecker.IsMatch(maybeNumeric);

    async Task<Repository> GetRepository(CarthagePackage package)
    {
        if (package.RepositoryType != PackageRepositoryType.Github)
        {
            // Callers inside this class only reach this for GitHub packages, so the null branch is
            // not hit from GetReleaseTagForPackage.
            return null;
        }

        (string owner, string name) = GetRepositoryNameParts(package.Url);
        GithubServiceClient client = _clientBalancer.GetClient();
        Repository repository = await client.Client.Repository.Get(owner, name);
        _clientBalancer.UpdateClient(client.Id, DateTime.UtcNow);
        return repository;
    }

    private (string, string) GetRepositoryNameParts(string url)
    {
        // Expects "owner/repo", optionally quoted; extra segments are ignored, and a URL without a
        // slash throws IndexOutOfRangeException.
        string[] parts = url.Trim('\"').Split('/');
        string owner = parts[0];
        string name = parts[1];
        return (owner, name);
    }

    /// <summary>
    /// Lines are produced lazily as the caller enumerates, and blank or whitespace-only lines are
    /// skipped.
    /// </summary>
    internal static async IAsyncEnumerable<string> ConvertBytesToLines(byte[] fileContent)
    {
        await using var memoryStream = new MemoryStream(fileContent);
        using var streamReader = new StreamReader(memoryStream);

        while (!streamReader.EndOfStream)
        {
            string? line = await streamReader.ReadLineAsync();
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            yield return line;
        }
    }

    /// <summary>
    /// Succeeds only for hash-like input, and the output is the input unchanged.
    /// </summary>
    private bool TryGetReleaseTagFromHash(string commitHash, out string releaseTagForPackage)
    {
        if (IsHash(commitHash))
        {
            releaseTagForPackage = commitHash;
            return true;
        }

        releaseTagForPackage = null;
        return false;
    }

    private bool TryGetReleaseTagInBetweenExistingVersions(string originalCommitHash, IEnumerable<Release> allReleasesDescendingOrdered, out string tagName)
    {
        // Example: constraint "2" gives version group "2" with no minor, so the bound becomes 2.0;
        // constraint "1.2-b1" gives 1.2.
        string versionWith = originalCommitHash.TrimStart('v');
        Match min = _isVersionNumberChecker.Match(versionWith);
        if (min.Success)
        {
            string minor = min.Groups["version"].Value;
            var constraints = new Version(min.Groups["minor"].Success ? minor : minor + ".0");

            // Walks releases in publish order while each tag parses as a version at or above the
            // bound and keeps the last one. For releases v2.1, v2.0, v1.9 and bound 2.0, that is
            // v2.0. A tag that does not parse ends the walk.
            Release? closest = allReleasesDescendingOrdered.TakeWhile(tag => Version.TryParse(tag.TagName.TrimStart('v'), out Version? tagVersion) && tagVersion >= constraints).LastOrDefault();
            if (closest != null)
            {
                tagName = closest.TagName;
                return true;
            }
        }

        tagName = null;
        return false;
    }

    private async Task<IReadOnlyList<RepositoryTag>> GetAllTagsFromRepository(long repositoryId)
    {
        // Concurrent first calls for the same id can each fetch and set the list; the later Set
        // replaces the earlier value.
        if (_tagsCache.TryGetValue(repositoryId.ToString(), out IReadOnlyList<RepositoryTag> tags))
        {
            return tags;
        }

        GithubServiceClient client = _clientBalancer.GetClient();
        IReadOnlyList<RepositoryTag> result = await client.Client.Repository.GetAllTags(repositoryId);
        _clientBalancer.UpdateClient(client.Id, DateTime.UtcNow);

        _tagsCache.Set(repositoryId.ToString(), result);
        return result;
    }

    private async Task<IReadOnlyList<Branch>> GetAllBranchesFromRepository(long repositoryId)
    {
        if (_branchesCache.TryGetValue(repositoryId.ToString(), out IReadOnlyList<Branch> branches))
        {
            return branches;
        }

        GithubServiceClient client = _clientBalancer.GetClient();
        IReadOnlyList<Branch> result = await client.Client.Repository.Branch.GetAll(repositoryId);
        _clientBalancer.UpdateClient(client.Id, DateTime.UtcNow);

        _branchesCache.Set(repositoryId.ToString(), result);
        return result;
    }

    private async Task<IReadOnlyList<Release>> GetAllReleasesFromRepository(long repositoryId)
    {
        if (_releasesCache.TryGetValue(repositoryId.ToString(), out IReadOnlyList<Release> releases))
        {
            return releases;
        }

        GithubServiceClient client = _clientBalancer.GetClient();
        IReadOnlyList<Release> result = await client.Client.Repository.Release.GetAll(repositoryId);
        _clientBalancer.UpdateClient(client.Id, DateTime.UtcNow);

        _releasesCache.Set(repositoryId.ToString(), result);
        return result;
    }
    
    /// <summary>
    /// Lists the repository root at the reference, and the result is not memoized here; repeat
    /// calls rely on the cache handler in the caller.
    /// </summary>
    private async Task<IReadOnlyList<RepositoryContent>> GetAllReferencesByRefFromRepository(long repositoryId, string reference)
    {
        GithubServiceClient client = _clientBalancer.GetClient();
        IReadOnlyList<RepositoryContent> result = await client.Client.Repository.Content.GetAllContentsByRef(repositoryId, reference);
        _clientBalancer.UpdateClient(client.Id, DateTime.UtcNow);
        
        return result;
    }
    
    /// <summary>
    /// Addressed by owner and repository name rather than by id, using the same reference as the
    /// listing.
    /// </summary>
    private async Task<byte[]> GetRawContentByRefFromRepository(string user, string repo, string contentPath, string reference)
    {
        GithubServiceClient client = _clientBalancer.GetClient();
        byte[] result = await client.Client.Repository.Content.GetRawContentByRef(user, repo, contentPath, reference);
        _clientBalancer.UpdateClient(client.Id, DateTime.UtcNow);
        
        return result;
    }
}
