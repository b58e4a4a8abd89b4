/*
 * User context that runs commands as the current process user. File paths come from the injected
 * file system or the current user's profile. Adapting a command only merges environment variables
 * and leaves the process name and arguments untouched.
 */
using System;
using System.Linq;
using System.IO.Abstractions;
using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Infrastructure.CommandLine;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

public sealed class DefaultUserContext : IUserContext, ICommandExecutionInterceptor, IUserFileSystem
{
    private readonly IOperatingSystemProvider _operatingSystemProvider;

    private readonly IScanArguments _scanArguments;

    private readonly IFileSystem _fileSystem;

    public DefaultUserContext(
        IScanArguments scanArguments,
        IOperatingSystemProvider operatingSystemProvider,
        IFileSystem fileSystem)
    {
        _operatingSystemProvider = operatingSystemProvider;
        _scanArguments = scanArguments;
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Fixed identity values: both IDs are always 0 and the name is always root, whatever account
    /// the process actually runs under.
    /// </summary>
    public ushort UserId => 0;

    public ushort GroupId => 0;

    public string Username => "root";

    public string GetTempFilePath() => _fileSystem.Path.GetTempFileName();

    public string GetRandomFileName() => _fileSystem.Path.GetRandomFileName();

    /// <summary>
    /// Non-Windows home is the real home folder of the current user.
    /// </summary>
    public string GetUserFilePath() =>
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

    public string GetUserTempPath() => _fileSystem.Path.GetTempPath();

    /// <summary>
    /// Takes a fresh copy of the process environment on each call, so the merges below never change
    /// the real environment.
    /// </summary>
    private static IDictionary<string, string> GetDefaultEnvironmentVariables() => Environment.GetEnvironmentVariables()
        .Cast<System.Collections.DictionaryEntry>()
        .ToDictionary(entry => (string)entry.Key, entry => (string)entry.Value);

    /// <summary>
    /// Later sources win, in this order: process environment, then scan-argument variables, then
    /// the caller's variables. E.g. PATH=/usr/bin from the process and PATH=/opt/bin from the
    /// caller gives /opt/bin.
    /// </summary>
    public AdaptedProcessInfo AdaptExecutionParams(string processName, string processArgs, IDictionary<string, string> environmentVariables)
    {
        return new AdaptedProcessInfo(
            processName,
            processArgs,
            GetDefaultEnvironmentVariables()
                .OverrideWithValuesFrom(_scanArguments.EnvironmentVariables)
                .OverrideWithValuesFrom(environmentVariables));
    }
}
