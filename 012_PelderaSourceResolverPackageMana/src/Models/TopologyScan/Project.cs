/*
 * A named project compared by value: two projects with the same Name are equal, compared with ==
 * so case matters, and hash alike. The constructor checks the name with
 * Ensure.NotNullOrWhitespace.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Peldera.Infra;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;

[ExcludeFromCodeCoverage]
public class Project
{
    public string Name { get; }

    public Project(string name)
    {
        Ensure.NotNullOrWhitespace(nameof(name), name);
        Name = name;
    }

    public override string ToString() => Name;

    /// <summary>
    /// Reference identity answers at once; otherwise any Project, including a subclass, is compared
    /// by name.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (ReferenceEquals(this, obj))
            return true;

        return obj is Project other && Equals(other);
    }

    public override int GetHashCode() => HashCode.Combine(Name);

    private bool Equals(Project other)
    {
        if (other == null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        return Name == other.Name;
    }
}
