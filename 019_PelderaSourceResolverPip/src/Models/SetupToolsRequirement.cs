namespace Peldera.SourceResolver.Pip.Models;

internal sealed class SetupToolsRequirement
{
    private string PackageName { get; }
    private bool IsOptional { get; }
    public SetupToolsRequirement(string packageName, bool isOptional)
    {
        PackageName = packageName;
        IsOptional = isOptional;
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(this, obj))
            return true;

        return obj is SetupToolsRequirement typedOther && Equals(typedOther);
    }

    public override int GetHashCode()
    {
        // The name is lowercased so the hash agrees with the case-insensitive name comparison in
        // Equals; otherwise equal requirements could land in different hash buckets.
        return HashCode.Combine(PackageName.ToLower(), IsOptional);
    }

    private bool Equals(SetupToolsRequirement other)
    {
        if (other == null)
            return false;

        if(ReferenceEquals(this, other))
            return true;

        // Requirements are equal only when both the optional flag and the name match, ignoring
        // case, so "Foo" and "foo" count as one requirement.
        return IsOptional == other.IsOptional && PackageName.Equals(other.PackageName, StringComparison.InvariantCultureIgnoreCase);
    }
}
