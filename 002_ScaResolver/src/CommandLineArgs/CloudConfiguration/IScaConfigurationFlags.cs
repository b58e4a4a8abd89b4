/*
 * Declares the command-line flags that point at the SCA service and its authentication server,
 * give the login or single sign-on provider, and attach teams and tags. The SCA merge step later
 * combines most of these values with values read from the configuration file.
 */
using CommandLine;
using System.Collections.Generic;


namespace ScaResolver.CommandLineArgs.CloudConfiguration;

public interface IScaConfigurationFlags
{
    [Option("sca-app-url", HelpText = "SCA Web Application URL")]
    string ScaAppUrl { get; set; }

    [Option("server-url", HelpText = "URL of the ScaApp API endpoint")]
    string ServerUrl { get; set; }

    [Option("authentication-server-url", HelpText = "URL of the authentication server endpoint")]
    string AuthenticationServerUrl { get; set; }

    [Option('a', "account", HelpText = "Authentication server account")]
    string Account { get; set; }

    [Option('u', "username", HelpText = "Authentication server username")]
    string Username { get; set; }

    [Option('p', "password", HelpText = "Authentication server password")]
    string? Password { get; set; }

    [Option("sso-provider", HelpText = "The single sign-on provider name")]
    string SsoProviderName { get; set; }

    /// <summary>
    /// With Separator ',', the argument "--project-teams a,b" is split into the two elements "a"
    /// and "b". Project tags and scan tags below are split the same way.
    /// </summary>
    [Option('t', "project-teams", HelpText = "Comma separated teams to be assigned to the project", Separator = ',')]
    ICollection<string> ProjectTeams { get; set; }

    [Option("project-tags", HelpText = "Comma separated tags to be assigned to the project", Separator = ',')]
    ICollection<string> ProjectTags { get; set; }

    [Option("scan-tags", HelpText = "Comma separated tags to be assigned per scan", Separator = ',')]
    ICollection<string> ScanTags { get; set; }

    /// <summary>
    /// The type is nullable so that an absent flag stays null, and the merge step then falls back
    /// to the file's threshold through ??.
    /// </summary>
    [Option("severity-threshold", HelpText = "The vulnerability severity level from which to return an error exit code")]
    SeverityThreshold? SeverityThreshold { get; set; }
}
