/*
 * Sends a Carthage package to the service that reads its manifests. Git URLs hosted on GitHub are
 * rewritten as GitHub packages and go to the GitHub service, other git packages go to the git
 * service, and binary or unknown types yield no manifests.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Carthage.DTO;
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.DTO.VersionConstraint;
using Peldera.SourceResolver.Carthage.Extensions;
using Peldera.SourceResolver.Carthage.PackageDownloader.GitServices;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using System.IO.Abstractions;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Carthage.PackageDownloader.PackageServices;

public sealed class CarthagePackageDownloaderService : ICarthagePackageDownloaderService
{
    private static readonly Regex GithubSourceRecognizer = new(@"^(https://(www\.)?github\.com/|git@github\.com:)(?<path>[\w\-_\.]+/(\w|-|_|(?!\.git$)\.)+)(\.git)?$", RegexOptions.Compiled);
    private readonly ICarthageGithubPackageService _githubService;
    private readonly ICarthageGitPackageService _gitService;

    public CarthagePackageDownloaderService(ICarthageGithubPackageService githubService, ICarthageGitPackageService gitService)
    {
        _githubService = githubService;
        _gitService = gitService;
    }


    public async Task<IEnumerable<CarthageManifestFile>> CollectInformationFromPackageReference(CarthagePackage package, string localBasePath)
    {
        switch (package.RepositoryType)
        {
            case PackageRepositoryType.Git when IsGithubUrl(package, out var newGithubPath):
                // Keeps the origin and the version constraint, and replaces the type and the URL.
                var (packageOrigin, _, _, versionConstraint) = package;
                package = new CarthagePackage(packageOrigin, PackageRepositoryType.Github, newGithubPath, versionConstraint);
                return await _githubService.CollectGithubRepositoryInformationFromPackageReference(package, localBasePath);

            case PackageRepositoryType.Git:
                // localBasePath serves as the base for relative repository paths.
                return await _gitService.CollectGitRepositoryInformationFromPackageReference(package, localBasePath);

            case PackageRepositoryType.Github:
                return await _githubService.CollectGithubRepositoryInformationFromPackageReference(package, localBasePath);

            case PackageRepositoryType.Binary:
                return Enumerable.Empty<CarthageManifestFile>();

            default:
                return Enumerable.Empty<CarthageManifestFile>();
        }
    }

    /// <summary>
    /// The result depends only on case-sensitive prefix checks. When the full pattern does not
    /// match, Replace leaves the string as it is, so newGithubPath is the trimmed URL.
    /// </summary>
    public static bool IsGithubUrl(CarthagePackage package, out string newGithubPath)
    {
        var cleanReference = package.Url.Trim('"');
        newGithubPath = GithubSourceRecognizer.Replace(cleanReference, "${path}");
        return cleanReference.StartsWith("https://github.com")
               || cleanReference.StartsWith("https://www.github.com")
               || cleanReference.StartsWith("git@github.com");
    }

    /// <summary>
    /// Hands the release-tag lookup to the GitHub service.
    /// </summary>
    public async Task<string> GetReleaseVersion(CarthagePackage package)
    {
        return await _githubService.GetReleaseTagForPackage(package);
    }
}
