/*
 * Flat per-dependency row used for scan output, with JSON-typed extra data and children. Three
 * constructors fill different subsets of the same settable properties, and their boolean
 * parameters come in different orders, so positional calls must match the overload they target.
 * Properties a constructor skips keep their defaults: null for Children and false for the flags.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

public sealed class DependencyDto
{
    /// <summary>
    /// Sets every property, with isTestDependency before potentialPrivate.
    /// </summary>
    public DependencyDto(string name, 
                         string version, 
                         string nodeId, 
                         bool isDevelopment, 
                         bool isDirect, 
                         bool isPluginDependency,
                         bool isTestDependency,
                         bool potentialPrivate,
                         bool isNpmVerified,
                         string resolvingModuleType, 
                         JObject additionalData, 
                         JArray children,
                         string packageManagerFile)
    {
        Name = name;
        Version = version;
        NodeId = nodeId;
        IsDevelopment = isDevelopment;
        IsDirect = isDirect;
        IsPluginDependency = isPluginDependency;
        IsTestDependency = isTestDependency;
        PotentialPrivate = potentialPrivate;
        IsNpmVerified = isNpmVerified;
        ResolvingModuleType = resolvingModuleType;
        AdditionalData = additionalData;
        Children = children;
        PackageManagerFile = packageManagerFile;
    }

    /// <summary>
    /// Leaves Children null, and takes potentialPrivate before isTestDependency, unlike the first
    /// constructor; swapping these two positional arguments silently exchanges the flags.
    /// </summary>
    public DependencyDto(string name, string version, string nodeId, bool isDevelopment, bool isDirect,
        bool isPluginDependency, bool potentialPrivate, bool isTestDependency, bool isNpmVerified, string resolvingModuleType,
        JObject additionalData, string packageManagerFile)
    {
        Name = name;
        Version = version;
        NodeId = nodeId;
        IsDevelopment = isDevelopment;
        IsDirect = isDirect;
        IsPluginDependency = isPluginDependency;
        PotentialPrivate = potentialPrivate;
        IsTestDependency = isTestDependency;
        IsNpmVerified = isNpmVerified;
        ResolvingModuleType = resolvingModuleType;
        AdditionalData = additionalData;
        PackageManagerFile = packageManagerFile;
    }

    /// <summary>
    /// Starts with the two booleans and puts name after node id; PotentialPrivate and IsNpmVerified
    /// stay false.
    /// </summary>
    public DependencyDto(bool isDevelopment, bool isDirect, string nodeId, string name, string version,
        string resolvingModuleType, JArray children, bool isPluginDependency, bool isTestDependency,
        JObject additionalData, string packageManagerFile)
    {
        IsDevelopment = isDevelopment;
        IsDirect = isDirect;
        NodeId = nodeId;
        Name = name;
        Version = version;
        ResolvingModuleType = resolvingModuleType;
        Children = children;
        IsPluginDependency = isPluginDependency;
        IsTestDependency = isTestDependency;
        AdditionalData = additionalData;
        PackageManagerFile = packageManagerFile;
    }

    public string Name { get; set; }

    public string Version { get; set; }

    public string NodeId { get; set; }

    public bool IsDirect { get; set; }

    public bool IsDevelopment { get; set; }

    public string ResolvingModuleType { get; set; }

    /// <summary>
    /// Raw JSON array of child identities, or null when the constructor used did not supply it.
    /// </summary>
    public JArray Children { get; set; }

    public bool IsPluginDependency { get; set; }
    public bool IsTestDependency { get; set; }
    
    public bool PotentialPrivate { get; set; }
    
    public bool IsNpmVerified { get; set; }
    
    public JObject AdditionalData { get; set; }

    public string PackageManagerFile { get; set; }

    /// <summary>
    /// Lists only name, version and node id, so rows differing in other fields print alike.
    /// </summary>
    public override string ToString()
    {
        return $"{nameof(Name)}: {Name}, {nameof(Version)}: {Version}, {nameof(NodeId)}: {NodeId}";
    }
}
