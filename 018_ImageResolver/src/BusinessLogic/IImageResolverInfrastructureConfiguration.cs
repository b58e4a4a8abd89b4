using Peldera.Infra;

namespace ImageResolver.BusinessLogic;

public interface IImageResolverInfrastructureConfiguration
{
    /// <summary>
    /// The syft executable; a bare name is looked up on the PATH.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "syft")]
    string SyftExecutablePath { get; }
}
