/*
 * Declares the optional command-line flags for a SAST server: the login user and password, the
 * project chosen by id or by name, and the server endpoint. None of them is required, so any of
 * them can be left unset on a run.
 */
using CommandLine;

namespace ScaResolver.CommandLineArgs.CloudConfiguration;

public interface ISastConfigurationFlags
{
    [Option("cxuser", HelpText = "SAST Authentication server username", Required = false)]
    public string SastUserName { get; set; }

    [Option("cxpassword", HelpText = "SAST Authentication server password", Required = false)]
    public string SastPassword { get; set; }

    [Option("cxprojectid", HelpText = "Id of the SAST project to use", Required = false)]
    public string SastProjectId { get; set; }

    [Option("cxprojectname", HelpText = "Name of the SAST project to use", Required = false)]
    public string SastProjectName { get; set; }

    [Option("cxserver", HelpText = "URL of the SAST server endpoint", Required = false)]
    public string SastServer { get; set; }
}
