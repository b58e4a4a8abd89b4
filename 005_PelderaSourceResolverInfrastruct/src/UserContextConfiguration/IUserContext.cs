/*
 * Describes a user by numeric ids and a name and gives user file and temp paths. It also inherits
 * the process-rewriting and temp-file members.
 */
using Peldera.SourceResolver.Infrastructure.CommandLine;

namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration
{
    public interface IUserContext : ICommandExecutionInterceptor, IUserFileSystem
    {
        ushort UserId { get; }

        ushort GroupId { get; }

        public string Username { get; }

        string GetUserFilePath();
        string GetUserTempPath();
    }
}
