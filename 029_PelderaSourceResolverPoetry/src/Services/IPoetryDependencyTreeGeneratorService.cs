/*
 * Declares an async producer of dependency tree rows for a working directory, in the row shape
 * that PoetryTextTreeRow.Parse returns.
 */
using Peldera.SourceResolver.Poetry.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

namespace Peldera.SourceResolver.Poetry.Services;

public interface IPoetryDependencyTreeGeneratorService
{
    Task<IReadOnlyCollection<PoetryTextTreeRow>> GenerateDependencyTree(string workingDirectory);
}
