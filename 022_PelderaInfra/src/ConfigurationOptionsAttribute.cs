/*
 * Marks a configuration property; AllowDefault starts false, so a marked property stays required
 * unless AllowDefault is set true.
 */
using Config.Net;

namespace Peldera.Infra;

[AttributeUsage(AttributeTargets.Property)]
public class ConfigurationOptionsAttribute : OptionAttribute
{
    public ConfigurationOptionsAttribute() => AllowDefault = false;

    public bool AllowDefault { get; set; }
}
