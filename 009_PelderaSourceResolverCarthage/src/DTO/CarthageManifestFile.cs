using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Peldera.SourceResolver.Carthage.DTO.Enum;
using Peldera.SourceResolver.Carthage.Extensions;

namespace Peldera.SourceResolver.Carthage.DTO
{
    /// <summary>
    /// Represent a manifest file in Carthage format as describe [here](https://github.com/Carthage/Carthage/blob/master/Documentation/Artifacts.md#cartfile).
    /// </summary>
    public sealed class CarthageManifestFile : CarthageManifest
    {
        /// <summary>
        /// Kept as a separate field only to back the read-only ManifestOrigin property; it is set
        /// once in the public constructor.
        /// </summary>
        private readonly ManifestOrigin _manifestSource;
        /// <summary>
        /// Origin of the content accessing this <see cref="CarthageManifestFile"/>
        /// </summary>
        public ManifestOrigin ManifestOrigin => _manifestSource;
        /// <summary>
        /// Path of the files containing the data this manifest file represents.
        /// </summary>
        public string Path { get; }
        /// <summary>
        /// Matches a line whose first non-whitespace character is '#', so indented comments are
        /// skipped too; a '#' after content does not make the line a comment.
        /// </summary>
        private static readonly Regex CommentLineMatcher = new Regex(@"^\s*#", RegexOptions.Compiled);

        /// <summary>
        /// Only reached through the public constructors, which also set the manifest source and
        /// path.
        /// </summary>
        private CarthageManifestFile(PackageOrigin origin, IEnumerable<CarthagePackage> elems) : base(origin, elems)
        {
        }

        /// <summary>
        /// <see cref="CarthageManifestFile"/> record type creator.
        /// </summary>
        /// <param name="origin">Origin of the parent package.</param>
        /// <param name="manifestSource">Origin of the manifest file.</param>
        /// <param name="path">Path to the manifest file.</param>
        /// <param name="elems">Set of package that must be park of this manifest.</param>
        public CarthageManifestFile(PackageOrigin origin, ManifestOrigin manifestSource, string path, IEnumerable<CarthagePackage> elems)
            : this(origin, elems)
        {
            // Set after the base constructor has already filled the list, so the packages are
            // added before the source and path are known.
            _manifestSource = manifestSource;
            Path = path;
        }

        /// <summary>
        /// <see cref="CarthageManifestFile"/> record type creator.
        /// </summary>
        /// <param name="origin">Origin of the parent package.</param>
        /// <param name="manifestSource">>Origin of the manifest file.</param>
        /// <param name="path">Path to the manifest file.</param>
        /// <param name="elems">Set of package that must be park of this manifest.</param>
        public CarthageManifestFile(PackageOrigin origin, ManifestOrigin manifestSource, string path, IEnumerable<string> elems)
            : this(origin, manifestSource, path, elems
                .Where(content => !string.IsNullOrWhiteSpace(content))                
                .Where(content => !IsCommentLine(content))
                .Select(x => x.ToCarthagePackage(origin)))
        {
        }

        /// <summary>
        /// Blank and comment lines are skipped, and packages whose parsed Url is null or whitespace
        /// are dropped, unlike the string-sequence constructor, which keeps them.
        /// </summary>
        private static async Task<IEnumerable<CarthagePackage>> ToCarthagePackages(IAsyncEnumerable<string> elements, PackageOrigin origin)
        {
            var packages = new List<CarthagePackage>();
            await foreach (var line in elements)
            {
                // Whitespace must be tested first: IsCommentLine is not reached for null lines.
                if (string.IsNullOrWhiteSpace(line) || IsCommentLine(line))
                    continue;

                var package = line.ToCarthagePackage(origin);

                // A line that does not parse to a URL is silently left out rather than raising an
                // error.
                if (!string.IsNullOrWhiteSpace(package.Url))
                {
                    packages.Add(package);
                }
            }
            return packages;
        }

        /// <summary>
        /// <see cref="CarthageManifestFile"/> record type creator.
        /// </summary>
        /// <param name="origin">Origin of the parent package.</param>
        /// <param name="manifestSource">>Origin of the manifest file.</param>
        /// <param name="path">Path to the manifest file.</param>
        /// <param name="elems">Set of package that must be park of this manifest.</param>
        public CarthageManifestFile(PackageOrigin origin, ManifestOrigin manifestSource, string path, IAsyncEnumerable<string> elems)
            : this(origin, manifestSource, path, ToCarthagePackages(elems, origin).Result)
        {
        }

        /// <summary>
        /// Applied only to non-blank lines by the callers, so the regex never sees null.
        /// </summary>
        private static bool IsCommentLine(string lineContent) => CommentLineMatcher.IsMatch(lineContent);
    }
}
