/*
 * Declares three hash computations over raw file bytes and a FileType. Each returns its hash as a
 * string, and they are named for whether whitespace, comments or both are left out.
 */
using Peldera.FileHashing.FileHashesCalculator.FileCleaners;
using System.Collections.Generic;
namespace Peldera.FileHashing.FileHashesCalculator
{
    public interface IFileHashesCalculator
    {
        string CalculateSpacelessFileHash(IReadOnlyCollection<byte> fileContent, FileType fileType);
        string CalculateCommentlessFileHash(IReadOnlyCollection<byte> fileContent, FileType fileType);
        string CalculateCommentlessAndSpacelessFileHash(IReadOnlyCollection<byte> fileContent, FileType fileType);
    }
}
