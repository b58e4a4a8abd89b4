/*
 * Declares the RubyGems tool operations: checking that gem and bundler respond, installing
 * Bundler, and generating a lock file from a manifest.
 */
using Peldera.SourceResolver.CommandExecution;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.CommandExecution;

public interface IRubyGemsCommandExecutorService
{
    Task InstallBundler();
    Task<bool> IsGemAvailable();
    Task<bool> IsBundlerAvailable();

    Task<CommandResult> RunLockCreationCommand(string manifestFilePath, string lockFilePath,
        string[] includeScopes = null, string[] excludeScopes = null);
}
