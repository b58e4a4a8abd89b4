/*
 * Holds one netrc entry: either a machine with a login and password, or a default entry with no
 * machine. Login and Password stay settable so the parser can fill them in as it reads later
 * lines.
 */
namespace Peldera.SourceResolver.Infrastructure.NetRc;

public sealed record NetRcCredential(string Machine, string Login, string Password)
{
    /// <summary>
    /// Default entries get an empty Machine, so HasFieldsSet always returns false for them.
    /// </summary>
    public NetRcCredential(bool isDefault, string login, string password) : this(string.Empty, login, password)
    {
        IsDefault = isDefault;
    }

    /// <summary>
    /// Login and password start empty until later lines set them.
    /// </summary>
    public NetRcCredential(string machine) : this(machine, string.Empty, string.Empty)
    {
        Machine = machine;
    }

    public bool IsDefault { get; }

    public string Login { get; set; } = Login;

    public string Password { get; set; } = Password;

    /// <summary>
    /// Returns true only when machine, login and password are all non-blank.
    /// </summary>
    public bool HasFieldsSet()
    {
        return !(string.IsNullOrWhiteSpace(Machine) || string.IsNullOrWhiteSpace(Login) ||
                 string.IsNullOrWhiteSpace(Password));
    }
}
