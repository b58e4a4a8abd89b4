/*
 * Holds one module of the graph under construction: its name, the version currently kept, that
 * version parsed as a semantic version, and the modules it points to.
 */
using Peldera.Infra;
using NuGet.Versioning;

namespace Peldera.SourceResolver.GoModules.GraphGenerator;

public sealed class GoModule
{
    private string Name { get; }
    private string Version { get; set; }
    public SemanticVersion SemanticVersion { get; private set; } = default!;
    public IList<GoModule> Children { get; private set; }

    public GoModule(string name, string version)
    {
        Name = name;
        Version = version;
        UpdateVersion(version);
    }

    public string GetIdentification()
    {
        return Version.IsNullOrEmpty()
            ? Name
            : $"{Name}@{Version}";
    }

    public void AddChild(GoModule child)
    {
        Children.Add(child);
    }

    public void UpdateVersion(string version)
    {
        Version = version;
        // A version change discards children collected for the old version. A leading v is
        // stripped before parsing, and an unparseable version leaves SemanticVersion as it was.
        Children = [];

        if (SemanticVersion.TryParse(version.TrimStart('v'), out var result))
        {
            SemanticVersion = result;
        }
    }
}
