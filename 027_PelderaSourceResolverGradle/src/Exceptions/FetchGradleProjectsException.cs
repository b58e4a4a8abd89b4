/*
 * Sealed exception whose only constructor sets a fixed failure message.
 */
using System;

namespace Peldera.SourceResolver.Gradle.Exceptions;

public sealed class FetchGradleProjectsException : Exception
{
    public FetchGradleProjectsException() : base("Failed to fetch gradle projects") { }
}
