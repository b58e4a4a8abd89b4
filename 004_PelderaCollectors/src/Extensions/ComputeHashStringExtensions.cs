/*
 * Returns SHA-256 or SHA-512 digests as Base64 text. Null byte arrays and null, empty or
 * whitespace-only strings become an empty string instead of being hashed.
 */
namespace Peldera.Collectors.Extensions
{
    public static class ComputeHashStringExtensions
    {
        public static string ToSha256(this byte[] input)
        {
            if (input is null)
                return string.Empty;
            
            // A 32-byte SHA-256 digest encodes to 44 Base64 characters, the last being one '='
            // pad.
            return System.Convert.ToBase64String(ComputeHashExtensions.Sha256(input));
        }

        public static string ToSha256(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            // Strings reach the hash as ASCII bytes through ComputeHashExtensions.
            return System.Convert.ToBase64String(ComputeHashExtensions.Sha256(text));
        }
        
        public static string ToSha512(this byte[] input)
        {
            if (input is null)
                return string.Empty;
            
            // A 64-byte SHA-512 digest encodes to 88 Base64 characters, ending in two '=' pads.
            return System.Convert.ToBase64String(ComputeHashExtensions.Sha512(input));
        }

        public static string ToSha512(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            return System.Convert.ToBase64String(ComputeHashExtensions.Sha512(text));
        }
    }
}
