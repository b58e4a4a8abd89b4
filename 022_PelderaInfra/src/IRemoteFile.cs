/*
 * A stream plus its relative path, disposed as one unit.
 */
namespace Peldera.Infra;

public interface IRemoteFile : IDisposable
{
    Stream Stream { get; }
    string RelativeFilePath { get; }
}
