/*
 * Declares the calls that adjust bower configuration before resolution and restore it afterwards.
 */
namespace Peldera.SourceResolver.Bower.DependencyResolution;

public interface IBowerConfigHandler
{
    Task PrepareDependencyResolution(string workingDirectory, string configFilePath);

    Task RestoreOriginalState(string workingDirectory, string configFilePath);
}
