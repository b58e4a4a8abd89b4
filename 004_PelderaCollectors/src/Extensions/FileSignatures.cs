/*
 * Byte prefixes that ByteArrayExtensions compares with the start of a buffer; only that many
 * leading bytes are checked, so an empty array here would match any buffer.
 */
namespace Peldera.Collectors.Extensions
{
    internal static class FileSignatures
    {
        internal static readonly byte[] DllSignature = {0x4D, 0x5A};

        internal static readonly byte[] TarGzSignature = {0x1F, 0x8B};

        internal static readonly byte[] ZipSignature = {0x50, 0x4B, 0x03, 0x04};
    }
}
