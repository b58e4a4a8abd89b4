/*
 * Declares one text-in, text-out operation for removing comments from file content.
 */
namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover
{
    public interface ICommentsRemover
    {
        string RemoveAllComments(string fileContent);
    }
}
