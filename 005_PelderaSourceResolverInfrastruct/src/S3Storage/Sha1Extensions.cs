using System;
using System.Security.Cryptography;
using System.Text;
using Peldera.FileHashing.Extensions;

// Internal stand-ins for the two outside extension namespaces S3StorageService imports; this
// assembly references neither Peldera.FileHashing nor Peldera.AwsInfra.
namespace Peldera.FileHashing.Extensions
{
    internal static class Sha1StringExtensions
    {
        /// <summary>
        /// SHA-1 of the UTF-8 bytes, as lower-case hex.
        /// </summary>
        public static string CalculateSha1(this string value) =>
            Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(value)));
    }
}

namespace Peldera.AwsInfra.Utils.Extensions
{
    internal static class UriSha1Extensions
    {
        public static string GetQuerySha1(this Uri value) =>
            value.Query.Length >= 1 ? value.Query.CalculateSha1() : string.Empty;
    }
}
