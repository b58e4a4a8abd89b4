using CommandLine;

namespace ScaResolver.Verbs;

/// <summary>
/// Version execution mode configuration flags
/// </summary>
[Verb("version", isDefault: false, HelpText = "Display version information.", Hidden = true)]
public sealed class VersionConfigurationFlags { }
