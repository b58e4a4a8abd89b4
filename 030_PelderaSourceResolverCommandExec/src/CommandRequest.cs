/*
 * Holds the settings for one command run: the trimmed command text, working directory, environment
 * variables, target execution environment, an output-reading flag and regexes used as retry rules.
 * Every public constructor reaches one of two constructors that set all fields. At construction
 * the retry rules always start with a default rule, and any rules the caller passes are appended
 * after it. The properties stay settable, so callers can replace any value after construction,
 * including the whole rule list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution;

public sealed class CommandRequest
{
    public bool Root { get; set; }
    public string Command { get; set; }
    public bool ReadOutput { get; set; } = true;
    public ExecutionEnvironment ExecutionEnvironment { get; set; }
    public string? WorkingDirectory { get; set; }
    public IEnumerable<Regex> RetryRules { get; set; }
    public IDictionary<string, string> EnvironmentVariables { get; set; }

    /// <summary>
    /// Chains with an empty working directory and a new empty environment dictionary, so each
    /// request gets its own dictionary.
    /// </summary>
    public CommandRequest(string command, ExecutionEnvironment executionEnvironment)
        : this(string.Empty, command, new Dictionary<string, string>(), executionEnvironment) { }

    public CommandRequest(
        string workingDirectory,
        string command,
        ExecutionEnvironment executionEnvironment
    )
        : this(
            workingDirectory,
            command,
            new Dictionary<string, string>(),
            executionEnvironment
        ) { }

    public CommandRequest(
        string workingDirectory,
        string command,
        IDictionary<string, string> environmentVariables,
        ExecutionEnvironment executionEnvironment
    )
    {
        // Trim strips surrounding whitespace from the command, so a command of "  ls -la \n" is
        // stored as "ls -la".
        Command = command.Trim();
        WorkingDirectory = workingDirectory;
        EnvironmentVariables = environmentVariables;
        RetryRules = GetDefaultRules();
        ExecutionEnvironment = executionEnvironment;
    }

    public CommandRequest(
        string workingDirectory,
        string command,
        IEnumerable<Regex> retryRules,
        ExecutionEnvironment executionEnvironment
    )
        : this(
            workingDirectory,
            command,
            retryRules,
            new Dictionary<string, string>(),
            executionEnvironment
        ) { }

    private CommandRequest(
        string workingDirectory,
        string command,
        IEnumerable<Regex> retryRules,
        IDictionary<string, string> environmentVariables,
        ExecutionEnvironment executionEnvironment
    )
    {
        Command = command.Trim();
        WorkingDirectory = workingDirectory;
        EnvironmentVariables = environmentVariables;
        var rules = GetDefaultRules();
        // Caller rules are appended after the default rule, so the default always comes first.
        // Duplicates are kept as given.
        rules.AddRange(retryRules);
        RetryRules = rules;
        ExecutionEnvironment = executionEnvironment;
    }

    private static List<Regex> GetDefaultRules()
    {
        // The inline (?i) flag makes the match case-insensitive, and \s+ accepts any run of
        // whitespace, so "connection   RESET" also matches.
        return new List<Regex>
        {
            new("(?i)Connection\\s+Reset"),
        };
    }
}
