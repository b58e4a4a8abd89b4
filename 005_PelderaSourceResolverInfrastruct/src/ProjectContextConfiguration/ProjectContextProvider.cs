/*
 * Holds the current project context in an AsyncLocal, so each async flow sees the value set in it
 * or inherited from its caller, and a value set in a child flow does not flow back to the caller.
 * ResetProjectContext casts the context to ProjectContext, disposes it and clears it.
 */
using System.Threading;

namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;

public sealed class ProjectContextProvider : IProjectContextProvider
{
    private readonly AsyncLocal<IProjectContext> _projectContext;

    public ProjectContextProvider()
    {
        _projectContext = new AsyncLocal<IProjectContext>();
    }

    public void SetProjectContext(IProjectContext projectContext)
    {
        _projectContext.Value = projectContext;
    }

    public IProjectContext GetProjectContext()
    {
        return _projectContext.Value;
    }

    public void ResetProjectContext()
    {
        // With nothing set, reset does nothing, so calling it twice is harmless.
        if (_projectContext.Value is null)
        {
            return;
        }

        ((ProjectContext)_projectContext.Value).Dispose();
        // Clearing the value after disposal makes later GetProjectContext calls in this flow
        // return null.
        _projectContext.Value = null;
    }
}
