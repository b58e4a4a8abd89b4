/*
 * Finds a Helm chart folder's values files matching a pattern.
 */
namespace ImageResolver.Domain.FileExtractors.Helm;

public interface IValuesFileFinder
{
    string[] FindValuesFiles(string chartDirectory, string pattern);
}
