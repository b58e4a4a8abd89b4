/*
 * Passes lookups to Environment.GetEnvironmentVariable, which returns null when the variable is
 * not set.
 */
using System;

namespace Peldera.SourceResolver.Infrastructure.OperatingSystem;

public sealed class EnvironmentVariableProvider : IEnvironmentVariableProvider
{
    public string GetEnvironmentVariable(string environmentVariable)
    {
        return Environment.GetEnvironmentVariable(environmentVariable);
    }
}
