/*
 * Asynchronously grants the given user context exclusive access to a file-system path.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.Infrastructure.PermissionsManagement
{
    public interface IPermissionsManager
    {
        Task AssignExclusivePermissions(string path, IUserContext userContext);
    }
}
