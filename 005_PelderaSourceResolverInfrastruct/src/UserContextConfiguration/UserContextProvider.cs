/*
 * Keeps the current user context in an AsyncLocal. A value set in one async flow reaches the code
 * that flow awaits or starts afterwards, but not other flows. ResetUserContext clears the value
 * back to null.
 */
using System.Threading;

namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

public sealed class UserContextProvider : IUserContextProvider
{
    private readonly AsyncLocal<IUserContext> _userContext;

    public UserContextProvider()
    {
        _userContext = new AsyncLocal<IUserContext>();
    }

    public void SetUserContext(IUserContext userContext)
    {
        _userContext.Value = userContext;
    }

    public IUserContext GetUserContext()
    {
        return _userContext.Value;
    }

    public void ResetUserContext()
    {
        if (_userContext.Value is null)
        {
            return;
        }

        _userContext.Value = null;
    }
}
