/*
 * Flags a string as an invalid URL unless it parses as an absolute http or https URI, logging a
 * warning in every invalid case.
 */
using System;
using Peldera.Logging.Abstractions.Interfaces;
using RestSharp;

namespace Peldera.SourceResolver.Infrastructure.Extensions;

public static class ValidateUrlExtension
{
    public static bool IsInvalidUrl(this string? url, IExtendedLogger logger)
    {
        try
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp ||
                                                                            uriResult.Scheme == Uri.UriSchemeHttps))
            {
                return false;
            }
            else
            {
                logger.Warning("The defined url is not valid. Url: $" + url);
                return true;
            }
        }
        catch (Exception e)
        {
            logger.Warning("Unexpected error validating if the url is valid.", e);
            return true;
        }
    }
}
