/*
 * Reads a string as an environment variable name, returning the variable's value, or the string
 * itself when unset.
 */
using Peldera.Infra;
using System;

namespace ScaResolver.Utils;

/// <summary>
/// Environment variables extension methods
/// </summary>
public static class EnvironmentVariableExtension
{
    public static string EnvironmentVariableOrValue(this string envVar)
    {
        return envVar.IsNullOrEmpty() ? envVar : (Environment.GetEnvironmentVariable(envVar) ?? envVar);
    }
}
