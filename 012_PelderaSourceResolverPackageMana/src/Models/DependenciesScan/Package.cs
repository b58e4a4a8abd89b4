/*
 * A package name with an optional version, equal by value on both fields, printed as name:version
 * or as the name alone when the version is blank.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public class Package
{
    public string Name { get; }
    public string? Version { get; set; }

    public Package(string name, string? version)
    {
        // Rejects a null, empty or whitespace name; Version may be null.
        Ensure.NotNullOrWhitespace(nameof(name), name);

        Name = name;
        Version = version;
    }

    public override string ToString()
    {
        return string.IsNullOrWhiteSpace(Version) ? Name : $"{Name}:{Version}";
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        return obj is Package other && Equals(other);
    }

    public override int GetHashCode()
    {
        // The hash follows the settable Version as well as Name, so it changes whenever Version
        // does.
        return HashCode.Combine(Name, Version);
    }

    private bool Equals(Package? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // A null Version equals only another null Version and not an empty string, although
        // ToString prints both as the bare name.
        return Name == other.Name && Version == other.Version;
    }
}
