/*
 * Turns Carthage manifest text and package entries into DTOs, and derives two locations from a
 * package URL: a folder name, and the place to fetch a git repository from.
 */
using Peldera.SourceResolver.Carthage.DTO;
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.PackageDownloader;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using System.Text;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Carthage.Extensions;

public static class CarthagePackageExtensions
{
    private static readonly Regex IsFilePath = new("^file://", RegexOptions.IgnoreCase);

    public static CarthagePackage ToCarthagePackage(this string packageEntry, PackageOrigin origin)
    {
        return PackageFactory.LoadPackage(origin, packageEntry);
    }

    /// <summary>
    /// This iterator is lazy, so the stream is built only when enumeration starts and each
    /// enumeration reads the string again; blank lines are kept.
    /// </summary>
    private static IEnumerable<string> GetLines(this string content)
    {
        using var mem = new MemoryStream(Encoding.UTF8.GetBytes(content));
        using var reader = new StreamReader(mem);
        while (!reader.EndOfStream) yield return reader.ReadLine();
    }

    public static CarthageManifestFile ToCarthagePackageManifestFile(this string content, PackageOrigin packageOrigin, ManifestOrigin manifestOrigin, string path)
    {
        return new CarthageManifestFile(packageOrigin, manifestOrigin, path, GetLines(content));
    }

    public static string FolderPath(this CarthagePackage package)
    {
        var segments = package.Url.Trim('"').Split('/');
        var name = segments[^1];
        var dot = name.LastIndexOf('.');
        return dot <= 0 ? name : name[..dot];
    }

    public static string GetGitRepositoryLocation(this CarthagePackage package, IUserContext userContext, string remoteUrl)
    {
        var clean = package.Url.Trim('"');

        if (Uri.IsWellFormedUriString(clean, UriKind.Absolute)) return clean;

        if (clean.StartsWith("~")) return Path.Combine(userContext.GetUserFilePath()!, clean[2..])!;

        if (IsFilePath.IsMatch(clean))
            return IsFilePath.Replace(clean, string.Empty);

        if (!Path.IsPathRooted(clean)) return Path.Combine(remoteUrl, clean);

        return Path.IsPathRooted(clean) ? Path.Combine(clean) : string.Empty;
    }
}
