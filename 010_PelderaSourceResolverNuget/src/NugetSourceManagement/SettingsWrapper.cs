/*
 * Forwards to NuGet's static Settings.LoadSpecificSettings so callers can depend on
 * ISettingsWrapper instead.
 */
using NuGet.Configuration;

namespace Peldera.SourceResolver.Nuget.NugetSourceManagement;

public sealed class SettingsWrapper : ISettingsWrapper
{
    public ISettings LoadSpecificSettings(string rootDirectory, string configFileName) =>
        Settings.LoadSpecificSettings(rootDirectory, configFileName);
}
