/*
 * Contract for LibGit2Sharp operations: cloning to a working directory, opening repositories by
 * path, checkout and typed object lookup.
 */
using System.Linq;
using LibGit2Sharp;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Carthage.PackageDownloader.GitServices
{
    public interface IGitRepositoryService
    {
        Branch Checkout(IRepository repository, string committishOrBranchSpec);
        string Clone(string sourceUrl, string workdirPath);
        IRepository Repository(string path);
        T Lookup<T>(IRepository repository, string objectish) where T : GitObject;
    }
}
