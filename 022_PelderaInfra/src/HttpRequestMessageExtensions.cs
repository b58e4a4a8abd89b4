/*
 * Builds a new request carrying the original's method, URI, version, options and headers.
 */
namespace Peldera.Infra;

public static class HttpRequestMessageExtensions
{
    public static HttpRequestMessage Clone(this HttpRequestMessage req)
    {
        // Content is the same instance, not a copy, so disposing either request disposes the
        // other's content too.
        HttpRequestMessage clone = new HttpRequestMessage(req.Method, req.RequestUri)
        {
            Content = req.Content,
            Version = req.Version
        };
        foreach (KeyValuePair<string, object> option in req.Options)
        {
            clone.Options.TryAdd(option.Key, option.Value);
        }

        foreach (KeyValuePair<string, IEnumerable<string>> header in req.Headers)
        {
            clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        return clone;
    }
}
