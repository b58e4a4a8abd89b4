/*
 * Declares the bower checks the resolver runs: whether bower works, whether an npm global resolver
 * is installed, and package info queries.
 */
using Peldera.SourceResolver.CommandExecution;

namespace Peldera.SourceResolver.Bower.CommandExecution;

public interface IBowerCommandExecutor
{
    Task<bool> IsInstalled();

    Task<CommandResult> IsResolverInstalled(string resolver);

    Task<CommandResult> GetPackageInfo(string workingDirectory, string name, string additionalParameters);
}
