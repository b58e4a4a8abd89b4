/*
 * Produces temporary file paths and random file names for a user.
 */
namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration
{
    public interface IUserFileSystem
    {
        string GetTempFilePath();
        string GetRandomFileName();
    }
}
