/*
 * Turns one Cartfile dependency line into a CarthagePackage. A compiled regular expression splits
 * the line into type, URL, optional constraint operator and optional version, and extension
 * methods turn these into typed values.
 */
using System.Text.RegularExpressions;
using Peldera.SourceResolver.Carthage.DTO;
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.Extensions;

namespace Peldera.SourceResolver.Carthage.PackageDownloader;

public static class PackageFactory
{
    /// <summary>
    /// Example: github "owner/lib" ~&gt; 1.2 gives type github, url "owner/lib" with its quotes
    /// kept, constraint ~&gt; and version 1.2. Quoted URLs and versions keep their quotes, so later
    /// code trims them.
    /// </summary>
    private static readonly Regex PackageLineMatcher = new Regex(
        @"^(?<type>\w+)\s+(?<url>""[^""]*""|\S+)\s*((?<constraint>\>=|~\>|==)\s*)?(?<version>""[^""]*""|\d+(\.\d+)*([+-]\w+(\.\d+)*)?)?\s*$",
        RegexOptions.Compiled);
    
    public static CarthagePackage LoadPackage(PackageOrigin origin, string packageSpecLine)
    {
        // A line that does not match still yields empty strings for every group, and those go to
        // the conversions unchanged.
        var matchPackage = PackageLineMatcher.Match(packageSpecLine);
        var constraintPackage = matchPackage.Groups["constraint"].Value;
        var versionPackage = matchPackage.Groups["version"].Value;
        var packageType = matchPackage.Groups["type"].Value;
        var url = matchPackage.Groups["url"].Value;

        var versionConstraint = constraintPackage.ToCarthageVersionConstraint(versionPackage);
        var packageTypeConstraint = packageType.ToCarthagePackageRepositoryType();
        return new CarthagePackage(origin, packageTypeConstraint, url, versionConstraint);
    }
}
