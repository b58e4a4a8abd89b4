/*
 * Holds the current user context, which callers set, read and clear with reset.
 */
namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration
{
    public interface IUserContextProvider
    {
        void SetUserContext(IUserContext userContext);
        IUserContext GetUserContext();
        void ResetUserContext();
    }
}
