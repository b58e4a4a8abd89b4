/*
 * Reports the Composer execution environment when at least one given path names a composer.json or
 * composer.lock file, and reports no environment otherwise. The environment is logged only when it
 * is returned, and the base directory plays no part in the decision.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.Infra;

namespace Peldera.SourceResolver.Composer
{
    [ExcludeFromCodeCoverage]
    internal sealed class ComposerExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
    {
        private readonly IFileSystem _fileSystem;
        private readonly IExtendedLogger _logger;

        public ComposerExecutionEnvironmentAnalyzer(IFileSystem fileSystem, IExtendedLogger logger)
        {
            _fileSystem = fileSystem;
            _logger = logger;
        }

        public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
        {
            // Any stops at the first matching path, so the filter does not run over the rest of
            // the list.
            if (!GetManifestFiles(relativeFilePaths).Any())
            {
                return Enumerable.Empty<ExecutionEnvironment>().ToTask();
            }

            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.Composer);
            // A single-item array is returned however many manifest files matched.
            return Task.FromResult<IEnumerable<ExecutionEnvironment>>(EnumerableExtensions.ToSingleItemArray(ExecutionEnvironment.Composer));
        }

        private IEnumerable<string> GetManifestFiles(IEnumerable<string> relativeFilePaths)
        {
            // Only the file name is compared, case-insensitively, so a path such as
            // "lib/Composer.LOCK" matches regardless of its directory.
            return relativeFilePaths.Where(filePath => _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("composer.json")
                                                       || _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("composer.lock"));
        }
    }
}
