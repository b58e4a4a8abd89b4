/*
 * Exception the native Maven API service raises when resolution fails.
 * NativeMavenApiRequestHandler catches it to set FailedToResolve.
 */
using System;

namespace Peldera.SourceResolver.Maven.MavenApi;

[Serializable]
public class MavenApiException : Exception
{
    public MavenApiException()
    {
    }

    public MavenApiException(string message) : base(message)
    {
    }

    public MavenApiException(string message, Exception inner) : base(message, inner)
    {
    }
}
