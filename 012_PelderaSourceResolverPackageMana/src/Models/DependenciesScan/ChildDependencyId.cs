/*
 * Immutable name-and-version pair for a child dependency, compared by value: two instances with
 * the same Name and Version are equal and hash alike. The constructor checks both parts with
 * Ensure.NotNullOrWhitespace before storing them.
 */
using System;
using Peldera.Infra;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public sealed class ChildDependencyId
{
    public string Name { get; }
    public string Version { get; }

    public ChildDependencyId(string name, string version)
    {
        Ensure.NotNullOrWhitespace(nameof(name), name);
        Ensure.NotNullOrWhitespace(nameof(version), version);
        
        Name = name;
        Version = version;
    }
    
    public override bool Equals(object obj)
    {
        return obj is ChildDependencyId id && 
               Name.Equals(id.Name) && 
               string.Equals(Version, id.Version);
    }
    
    public override int GetHashCode()
    {
        return HashCode.Combine(Name, Version);
    }

    /// <summary>
    /// Gives "name:version", for example "a:1.0".
    /// </summary>
    public override string ToString() => Name + ":" + Version;
}
