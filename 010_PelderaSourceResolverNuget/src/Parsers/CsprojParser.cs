/*
 * Reads a project file through the file-system abstraction and parses it as XML. It then returns
 * every PackageReference found under Project/ItemGroup as a set of name/version packages.
 * Malformed XML is logged and produces an empty set. Each version is taken from the Version
 * attribute, then from a Version child element, and otherwise is an empty string.
 */
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Extensions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Nuget.Parsers
{
    public sealed class CsprojParser : ICsprojParser
    {
        private readonly IFileSystem _fileSystem;
        private readonly IExtendedLogger _logger;
        private readonly CancellationToken _cancellationToken;

        public CsprojParser(IFileSystem fileSystem, IExtendedLogger logger, ICancellationTokenProvider cancellationTokenProvider)
        {
            _fileSystem = fileSystem;
            _logger = logger;
            // The token is fetched once here, so every read made by this instance observes the
            // same scan-wide cancellation.
            _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        }
        
        public async Task<ISet<Package>> GetPackageReferences(string csProjPath)
        {
            var result = new HashSet<Package>();
            XDocument document;

            try
            {
                // Only XmlException is caught below, so failures while reading the file propagate
                // to the caller.
                document = XDocument.Parse(await _fileSystem.ReadFileAsync(csProjPath, _logger, _cancellationToken));
            }
            catch (XmlException ex)
            {
                _logger.Warning("Not a valid file. File path: " + csProjPath, ex);
                return result;
            }

            // Names are matched with no XML namespace, so a root that declares xmlns does not
            // match. If the Project root is missing, the chain yields null instead of throwing.
            var itemGroup = document.Element("Project")?.Elements("ItemGroup");
            var packageReferences = itemGroup?.Elements("PackageReference");

            if (packageReferences.IsNullOrEmpty())
            {
                _logger.Info("No package references found.");
                return result;
            }

            foreach (var reference in packageReferences)
            {
                var packageNameAttr = reference.Attribute("Include");
                // References without Include are skipped, because a package cannot be identified
                // without a name.
                if (packageNameAttr == null)
                {
                    _logger.Info("Package reference does not have \"Include\" attribute.");
                    continue;
                }

                var packageName = packageNameAttr.Value;
                var packageVersion = GetPackageVersion(reference);

                result.Add(new Package(packageName, packageVersion));
            }

            return result;
        }

        /// <summary>
        /// The attribute form wins over the element form. For example, Version="1.2.0" beats a
        /// Version child element holding 2.0.0. When neither form is present, the result is
        /// string.Empty and never null.
        /// </summary>
        private static string GetPackageVersion(XElement reference)
        {
            var versionAttr = reference.Attribute("Version");
            if (versionAttr != null)
            {
                return versionAttr.Value;
            }

            var versionElement = reference.Element("Version");
            return versionElement != null ? versionElement.Value : string.Empty;
        }
    }
}
