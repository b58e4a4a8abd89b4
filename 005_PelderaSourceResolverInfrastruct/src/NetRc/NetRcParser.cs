/*
 * Reads a netrc file into NetRcCredential entries, applying regular expressions line by line to
 * trimmed, non-blank lines. Each line is tried first as a default entry and then as a machine
 * entry. A machine line that also has its login and password yields a complete credential at once.
 * A bare machine line starts a pending credential, which later login and password lines fill in.
 * The pending credential is added once all three fields are non-blank, and then cleared. At the
 * end only the last default entry is kept.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Infrastructure.NetRc;

public sealed class NetRcParser : INetRcParser
{
    private const string MachinePattern = @"machine\s+(?<machine>[^\s]+)";
    /// <summary>
    /// The value is either quoted, allowing spaces and backslash escapes, or a run of
    /// non-whitespace. Both forms capture into the same group, which excludes the quotes and leaves
    /// escape sequences as written.
    /// </summary>
    private const string LoginPattern = @"login\s+(?:\""(?<login>(\\.|[^""])*)\""|(?<login>[^\s]+))";
    private const string PasswordPattern = @"password\s+(?:\""(?<password>(\\.|[^""])*)\""|(?<password>[^\s]+))";

    /// <summary>
    /// A default entry is recognised only when its login and password are on the same line as the
    /// word default.
    /// </summary>
    private readonly Regex _defaultRegex = new(@$"default\s+{LoginPattern}\s+{PasswordPattern}", RegexOptions.Compiled);
    private readonly IFileSystem _fileSystem;

    /// <summary>
    /// The inline group needs a login and a password running to the end of the line; otherwise only
    /// the machine name is captured.
    /// </summary>
    private readonly Regex
        _machineRegex = new(@$"{MachinePattern}(?<inline>\s+{LoginPattern}\s+{PasswordPattern}$)?",
            RegexOptions.Compiled);

    private readonly Regex _loginRegex = new(LoginPattern, RegexOptions.Compiled);
    private readonly Regex _passwordRegex = new(PasswordPattern, RegexOptions.Compiled);


    public NetRcParser(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }

    public async Task<IEnumerable<NetRcCredential>> Parse(string filePath)
    {
        if (!_fileSystem.File.Exists(filePath))
        {
            // A missing file throws instead of returning an empty list.
            throw new FileNotFoundException("File not found", filePath);
        }

        var credentials = new List<NetRcCredential>();
        var lines = (await _fileSystem.File.ReadAllLinesAsync(filePath))
            .Select(x => x.Trim())
            .Where(x => !string.IsNullOrWhiteSpace(x));

        // Login and password lines that come before any machine line are ignored, because
        // ParseLogin and ParsePassword skip a null pending credential.
        NetRcCredential currentCredential = null!;
        foreach (var line in lines)
        {
            // A bare machine line returns false and falls through, so "machine h login u" sets
            // both the machine and the login from the same line.
            if (ParseDefault(line, credentials) || ParseMachine(line, credentials, ref currentCredential))
            {
                continue;
            }

            ParseLogin(line, currentCredential);
            ParsePassword(line, currentCredential);
            // For the lines "machine h", "login u" and "password p", the credential is added when
            // the third line is read; a machine whose login or password never appears is never
            // added.
            if (currentCredential is not null && currentCredential.HasFieldsSet())
            {
                credentials.Add(currentCredential);
                currentCredential = null!;
            }
        }

        KeepOnlyLastDefault(credentials);

        return credentials;
    }

    private void ParsePassword(string line, NetRcCredential currentCredential)
    {
        var passwordMatch = _passwordRegex.Match(line);
        if (!passwordMatch.Success || currentCredential is null)
        {
            return;
        }

        // A later password line overwrites any earlier one for the same pending credential.
        currentCredential.Password = passwordMatch.Groups["password"].Value;
    }

    private void ParseLogin(string line, NetRcCredential currentCredential)
    {
        var loginMatch = _loginRegex.Match(line);
        if (!loginMatch.Success || currentCredential is null)
        {
            return;
        }

        currentCredential.Login = loginMatch.Groups["login"].Value;
    }

    private bool ParseMachine(string line, ICollection<NetRcCredential> credentials, ref NetRcCredential currentCredential)
    {
        var machineMatch = _machineRegex.Match(line);
        if (!machineMatch.Success)
        {
            return false;
        }

        string machine;
        if (machineMatch.Success && machineMatch.Groups["inline"].Success)
        {
            machine = machineMatch.Groups["machine"].Value;
            var login = machineMatch.Groups["login"].Value;
            var password = machineMatch.Groups["password"].Value;
            credentials.Add(new NetRcCredential(machine, login, password));
            return true;
        }

        machine = machineMatch.Groups["machine"].Value;
        // A new machine line replaces any incomplete pending credential, which is then discarded.
        currentCredential = new NetRcCredential(machine);
        // Returns false so the caller still reads a login or password on this same line.
        return false;

    }

    private bool ParseDefault(string line, ICollection<NetRcCredential> credentials)
    {
        var defaultMatch = _defaultRegex.Match(line);
        if (!defaultMatch.Success)
        {
            return false;
        }

        var login = defaultMatch.Groups["login"].Value;
        var password = defaultMatch.Groups["password"].Value;
        // Default entries go straight into the list and leave any pending machine credential
        // untouched.
        credentials.Add(new NetRcCredential(true, login, password));
        return true;
    }

    private static void KeepOnlyLastDefault(List<NetRcCredential> credentials)
    {
        var lastDefault = credentials.LastOrDefault(x => x.IsDefault);
        if (lastDefault is null)
        {
            return;
        }

        // ReferenceEquals is used because two defaults with the same login and password are equal
        // as records; comparing by value would remove every copy of the last one.
        credentials.RemoveAll(x => x.IsDefault && !ReferenceEquals(x, lastDefault));
    }
}
