/*
 * A permissions manager that does nothing: it ignores the path and user context and returns an
 * already completed task.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.Infrastructure.PermissionsManagement;

public sealed class EmptyPermissionsManager : IPermissionsManager
{
    public Task AssignExclusivePermissions(string path, IUserContext userContext)
    {
        return Task.CompletedTask;
    }
}
