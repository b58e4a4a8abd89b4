/*
 * Registers folder paths, then disposes of every registered folder in one call.
 */
namespace Peldera.SourceResolver.Carthage.Providers
{
    public interface ICarthageDisposableFolder
    {
        void AddFolder(string path);
        void DisposeAll();
    }
}
