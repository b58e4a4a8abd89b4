/*
 * Computes raw SHA-1 digests of strings and SHA-256 or SHA-512 digests of strings or byte arrays,
 * creating and disposing a hash object on each call. Strings are encoded to bytes first, and
 * Ensure.NotNull rejects null input of either kind.
 */
using System.Security.Cryptography;
using Peldera.Infra;

namespace Peldera.Collectors.Extensions
{
    public static class ComputeHashExtensions
    {
        public static byte[] Sha1(
            string text)
        {
            Ensure.NotNull(nameof(text), text);
            
            using SHA1 sha1 = SHA1.Create();
            // SHA-1 encodes the text as UTF-8 through the default GetBytes, unlike the SHA-256 and
            // SHA-512 string overloads.
            return sha1.ComputeHash(StringExtensions.GetBytes(text));
        }

        public static byte[] Sha256(
            byte[] input)
        {
            Ensure.NotNull(nameof(input), input);
            
            using SHA256 sha256 = SHA256.Create();
            return sha256.ComputeHash(input);
        }

        public static byte[] Sha256(
            string text)
        {
            Ensure.NotNull(nameof(text), text);
            
            // ASCII encoding replaces each non-ASCII character with '?', so texts that differ only
            // in such characters give the same hash.
            return Sha256(StringExtensions.GetBytes(text, System.Text.Encoding.ASCII));
        }
        
        public static byte[] Sha512(
            byte[] input)
        {
            Ensure.NotNull(nameof(input), input);
            
            using SHA512 sha512 = SHA512.Create();
            return sha512.ComputeHash(input);
        }

        public static byte[] Sha512(
            string text)
        {
            Ensure.NotNull(nameof(text), text);
            
            return Sha512(StringExtensions.GetBytes(text, System.Text.Encoding.ASCII));
        }
    }
}
