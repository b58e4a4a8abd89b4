/*
 * Converts between Carthage's text forms and the DTO enums and version-constraint objects.
 * Operator and version strings become constraint objects, enum values map back to operator and
 * repository-type strings, and manifest file names map to a package origin. Each mapping is a
 * switch with a fallback for input it does not recognise.
 */
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.DTO.VersionConstraint;
using System.Collections.Immutable;

namespace Peldera.SourceResolver.Carthage.Extensions;

public static class CarthageEnumExtensions
{
    /// <summary>
    /// Version must be non-null because StartsWith runs before the switch. With no known operator,
    /// a non-empty version becomes an exact version unless it is quoted and not parsable by
    /// System.Version, which makes it a git reference: "\"1.2\"" gives ExactlyVersion, "\"main\""
    /// gives GitReferenceVersion, and an empty version gives AnyVersion.
    /// </summary>
    public static IVersionConstraint ToCarthageVersionConstraint(this string constraint, string version)
    {
        var firstCharIsQuote = version.StartsWith('"');
        var versionStringIsParsable = System.Version.TryParse(version.Trim('"'), out var _);

        return constraint switch
        {
            "==" => new ExactlyVersion(version, true),
            ">=" => new AtLeastVersion(version),
            "~>" => new CompatibleWithVersion(version),
            _ => !string.IsNullOrEmpty(version) ? (!firstCharIsQuote || versionStringIsParsable ? new ExactlyVersion(version, false) : new GitReferenceVersion(version)) : new AnyVersion()
        };
    }

    /// <summary>
    /// Reverses the operator mapping above; any other enum value yields an empty string.
    /// </summary>
    public static string ToConstraintString(this PackageVersionConstraint constraint)
    {
        return constraint switch
        {
            PackageVersionConstraint.Exactly => "==",
            PackageVersionConstraint.AtLeast => ">=",
            PackageVersionConstraint.CompatibleWith => "~>",
            _ => ""
        };
    }

    public static PackageRepositoryType ToCarthagePackageRepositoryType(this string repositoryType)
    {
        return repositoryType switch
        {
            "git" => PackageRepositoryType.Git,
            "binary" => PackageRepositoryType.Binary,
            "github" => PackageRepositoryType.Github,
            _ => PackageRepositoryType.Unknown
        };
    }

    public static string ToTypeString(this PackageRepositoryType repositoryType)
    {
        return repositoryType switch
        {
            PackageRepositoryType.Git => "git",
            PackageRepositoryType.Binary => "binary",
            PackageRepositoryType.Github => "github",
            _ => string.Empty
        };
    }

    /// <summary>
    /// isPrivate overrides the file name. Otherwise only the last path segment is compared,
    /// ignoring case, so "deps/Cartfile.Resolved" maps to Resolved.
    /// </summary>
    public static PackageOrigin ToCarthagePackageOrigin(this string manifestFileName, bool isPrivate = false)
    {
        var fileName = Path.GetFileName(manifestFileName);

        if (isPrivate)
            return PackageOrigin.Private;

        return fileName.ToLowerInvariant() switch
        {
            "cartfile" => PackageOrigin.Regular,
            "cartfile.resolved" => PackageOrigin.Resolved,
            "cartfile.private" => PackageOrigin.Private,
            _ => PackageOrigin.Unknown
        };
    }
}
