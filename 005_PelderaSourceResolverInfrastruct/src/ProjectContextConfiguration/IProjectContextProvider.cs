/*
 * Holds the current project context, which callers set, read and clear with reset.
 */
namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration
{
    public interface IProjectContextProvider
    {
        void SetProjectContext(IProjectContext projectContext);
        IProjectContext GetProjectContext();
        void ResetProjectContext();
    }
}
