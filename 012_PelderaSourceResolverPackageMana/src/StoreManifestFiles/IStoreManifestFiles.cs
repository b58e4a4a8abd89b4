/*
 * Contract that asynchronously stores the given manifest files, given relative to a working
 * directory, under a scan id, optionally with extra supported file patterns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;

public interface IStoreManifestFiles
{
    Task Store(string workingDirectory, string scanId, IEnumerable<string> manifestFilesRelativePaths,
        ScanFilePattern additionalSupportedFilePatterns = null);
}
