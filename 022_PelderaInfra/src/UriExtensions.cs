/*
 * Modifies URLs: replaces the fragment with a time-based random value, or merges query parameters.
 */
using System.Web;

namespace Peldera.Infra
{
    public static class UriExtensions
    {
        public static Uri AddRandomFragment(this Uri url)
        {
            Uri uri = url;
            
            // The fragment is the ToUnixTime value of UtcNow followed by a random number from 0 to
            // 999998 padded to six digits.
            return new Uri(uri, $"#{DateTime.UtcNow.ToUnixTime()}{Random.Shared.Next(0, 999999).ToString().PadLeft(6, '0')}");
        }

        public static Uri AddGetParameters(this Uri url, Dictionary<string, string> parameters)
        {
            var uriBuilder = new UriBuilder(url);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);

            foreach (var param in parameters)
            {
                // A key already in the query is overwritten, not duplicated.
                query[param.Key] = param.Value;
            }

            uriBuilder.Query = query.ToString()!;
            
            return uriBuilder.Uri;
        }
    }
}
