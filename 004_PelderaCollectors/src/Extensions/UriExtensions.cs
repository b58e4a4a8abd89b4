using System;
using Peldera.FileHashing.Extensions;

namespace Peldera.Collectors.Extensions
{
    public static class UriExtensions
    {
        public static string GetQuerySha1(
            this Uri value)
        {
            return value.Query.Length >= 1 
                ? value.Query.CalculateSha1() 
                : string.Empty;
        }
    }
}
