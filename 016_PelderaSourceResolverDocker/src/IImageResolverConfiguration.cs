using System.Diagnostics.CodeAnalysis;
using Peldera.Infra;

namespace Peldera.SourceResolver.Docker;

/// <summary>
/// Represents image resolver configuration 
/// </summary>
[SuppressMessage("ReSharper", "StringLiteralTypo")]
public interface IImageResolverConfiguration
{
    /// <summary>
    /// Docker hub username.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    public string DockerhubUsername { get; set; }
    
    /// <summary>
    /// Docker hub token.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    public string DockerhubToken { get; set; }
}
