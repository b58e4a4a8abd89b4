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
        // The name is hashed with the same case-insensitive comparer used in Equals so the hash
        // agrees with it; otherwise equal requirements could land in different hash buckets.
        return HashCode.Combine(StringComparer.InvariantCultureIgnoreCase.GetHashCode(PackageName), IsOptional);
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
