using System.Security.Cryptography;
using Peldera.Infra;

namespace Peldera.Collectors.Extensions
{
    public static class ComputeHashExtensions
    {
        public static byte[] Sha256(
            byte[] input)
        {
            Ensure.NotNull(input, nameof(input));
            
            using SHA256 sha256 = SHA256.Create();
            return sha256.ComputeHash(input);
        }

        public static byte[] Sha256(
            string text)
        {
            Ensure.NotNull(text, nameof(text));
            
            return Sha256(StringExtensions.GetBytes(text, System.Text.Encoding.ASCII));
        }
        
        public static byte[] Sha512(
            byte[] input)
        {
            Ensure.NotNull(input, nameof(input));
            
            using SHA512 sha512 = SHA512.Create();
            return sha512.ComputeHash(input);
        }

        public static byte[] Sha512(
            string text)
        {
            Ensure.NotNull(text, nameof(text));
            
            return Sha512(StringExtensions.GetBytes(text, System.Text.Encoding.ASCII));
        }
    }
}
