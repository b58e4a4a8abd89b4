/*
 * Takes a link and gives back its relative storage path.
 */
namespace Peldera.Infra;

public interface IPresignedUrlGenerator
{
    string ExtractRelativePathFromLink(string link);
}
