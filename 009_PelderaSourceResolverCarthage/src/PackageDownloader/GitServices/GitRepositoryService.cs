/*
 * Passes clone, checkout, object lookup and repository opening straight through to LibGit2Sharp,
 * so callers can depend on IGitRepositoryService instead of the static library calls.
 */
using LibGit2Sharp;

namespace Peldera.SourceResolver.Carthage.PackageDownloader.GitServices;

public class GitRepositoryService : IGitRepositoryService
{
    public Branch? Checkout(IRepository repository, string committishOrBranchSpec) => Commands.Checkout(repository, committishOrBranchSpec);

    public string? Clone(string sourceUrl, string workdirPath) => LibGit2Sharp.Repository.Clone(sourceUrl, workdirPath);

    public T Lookup<T>(IRepository repository, string objectish) where T : GitObject => repository.Lookup<T>(objectish);

    public IRepository Repository(string path) => new LibGit2Sharp.Repository(path);
}
