/*
 * Describes how to run Python and pip for the Python 2 and Python 3 execution environments. Each
 * service supplies the interpreter command, a pip check command built from that command, and
 * default versions for the pipdeptree and graphviz modules. The Python 2 service returns fixed
 * values. The Python 3 service picks its command from the operating system and from a cloud flag
 * that it captures when constructed.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Pip.CommandExecution;

internal sealed class Pip2ExecutableService : IPipExecutableService
{
    public ExecutionEnvironment ExecutionEnvironment => ExecutionEnvironment.Python2;

    public string GetExecutable() => "python";

    public PythonVersion PythonVersion => PythonVersion.V2;

    public string GetInstallationVerificationCommand()
    {
        // The check reuses GetExecutable, so pip is verified through the same interpreter that
        // later commands run, giving "python -m pip -V".
        return GetExecutable() + " -m pip -V";
    }

    public string GetPipDepTreeDefaultVersion()
    {
        return "2.2.1";
    }

    public string GetGraphvizDefaultVersion()
    {
        return "0.16";
    }
}

internal sealed class Pip3ExecutableService : IPipExecutableService
{
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly bool _isCloud;

    public Pip3ExecutableService(
        IOperatingSystemProvider operatingSystemProvider,
        ISourceResolverConfiguration configuration)
    {
        _operatingSystemProvider = operatingSystemProvider;
        // The cloud flag is read once here, so later configuration changes do not alter the chosen
        // executable.
        _isCloud = configuration.IsCloud;
    }

    public ExecutionEnvironment ExecutionEnvironment => ExecutionEnvironment.Python3;

    /// <summary>
    /// Windows or cloud mode gives "python"; any other case gives "python3". For example, a
    /// non-cloud Linux run checks pip with "python3 -m pip -V".
    /// </summary>
    public string GetExecutable() =>
        _operatingSystemProvider.IsWindows() || _isCloud
            ? "python"
            : "python3";

    public PythonVersion PythonVersion => PythonVersion.V3;

    public string GetInstallationVerificationCommand()
    {
        return GetExecutable() + " -m pip -V";
    }

    public string GetPipDepTreeDefaultVersion()
    {
        return "2.3.1";
    }

    public string GetGraphvizDefaultVersion()
    {
        return "0.20.1";
    }
}
