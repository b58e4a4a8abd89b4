/*
 * Exposes only the temp-file and random-name helpers of an IFileSystem as an IUserFileSystem. The
 * constructor is private, so instances can only come from FromFileSystem.
 */
using System.IO.Abstractions;

namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

public sealed class DefaultUserFileSystem : IUserFileSystem
{
    private readonly IFileSystem _fileSystem;

    public static IUserFileSystem FromFileSystem(IFileSystem fileSystem) => new DefaultUserFileSystem(fileSystem);

    private DefaultUserFileSystem(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }

    public string GetTempFilePath() => _fileSystem.Path.GetTempFileName();

    public string GetRandomFileName() => _fileSystem.Path.GetRandomFileName();
}
