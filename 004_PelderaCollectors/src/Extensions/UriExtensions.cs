/*
 * Hashes a URI's query string with SHA-1 as lowercase hex, or returns an empty string when there
 * is no query.
 */
using System;

namespace Peldera.Collectors.Extensions
{
    public static class UriExtensions
    {
        public static string GetQuerySha1(
            this Uri value)
        {
            // Query includes the leading '?', which is hashed too; the result is 40 hex
            // characters.
            return value.Query.Length >= 1 
                ? ComputeHashExtensions.Sha1(value.Query).GetHexString().ToLowerInvariant() 
                : string.Empty;
        }
    }
}
