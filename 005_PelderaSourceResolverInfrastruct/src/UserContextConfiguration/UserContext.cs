/*
 * User context for running commands as a given user and group. On non-Windows systems it rewraps
 * each command in setpriv and builds a minimal environment. On Windows it leaves commands as they
 * are.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Infrastructure.CommandLine;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

public sealed class UserContext : IUserContext, ICommandExecutionInterceptor, IUserFileSystem
{
    private readonly IOperatingSystemProvider _operatingSystemProvider;

    private readonly IScanArguments _scanArguments;

    public UserContext(ushort userId, ushort groupId, string username, IScanArguments scanArguments, IOperatingSystemProvider operatingSystemProvider)
    {
        _operatingSystemProvider = operatingSystemProvider;
        _scanArguments = scanArguments;
        Username = username;
        GroupId = groupId;
        UserId = userId;
    }

    public ushort UserId { get; }

    public ushort GroupId { get; }

    public string Username { get; }

    public AdaptedProcessInfo AdaptExecutionParams(string processName, string args, IDictionary<string, string> environmentVariables)
    {
        // On Windows no user switch happens, and the caller's environment variables are dropped
        // because null is passed instead.
        if (_operatingSystemProvider.IsWindows())
        {
            return new AdaptedProcessInfo(processName, args, environmentVariables: null);
        }

        // A leading -c is removed because the wrapper adds its own bash -c; e.g. "-c ls -la"
        // becomes "ls -la".
        if (args.StartsWith("-c"))
        {
            args = args["-c".Length..].Trim();
        }

        // With UserId 1001 and GroupId 1001 this gives "--reuid 1001 --regid 1001 --clear-groups
        // bash -c ls -la". The environment starts with only HOME and PATH, and then scan-argument
        // and caller variables override it.
        return new AdaptedProcessInfo(
            processName: "setpriv",
            args: $"--reuid {UserId} --regid {GroupId} --clear-groups bash -c {args}",
            GetUserEnvironmentVariables()
                .OverrideWithValuesFrom(_scanArguments.EnvironmentVariables)
                .OverrideWithValuesFrom(environmentVariables));
    }

    /// <summary>
    /// Outside Windows only a path is returned and no file is created, unlike Path.GetTempFileName.
    /// </summary>
    public string GetTempFilePath() => _operatingSystemProvider.IsWindows()
        ? Path.GetTempFileName()
        : Path.Combine(Path.GetTempPath(), GetRandomFileName());

    public string GetRandomFileName() => Path.GetRandomFileName();

    public string GetUserFilePath() =>
        _operatingSystemProvider.IsWindows() ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : "/home/" + Username;

    public string GetUserTempPath() => Path.GetTempPath();

    private IDictionary<string, string> GetUserEnvironmentVariables() => new Dictionary<string, string>
    {
        { "HOME", "/home/" + Username },
        { "PATH", Environment.GetEnvironmentVariable("PATH") }
    };
}
