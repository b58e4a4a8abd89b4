/*
 * Holds the current DockerResolveOptions in an AsyncLocal, so a value set here flows to code
 * awaited afterwards in the same async flow and stays hidden from other flows. Reading before any
 * value is set returns null.
 */
namespace Peldera.SourceResolver.Docker;

public sealed class DockerResolveOptionsProvider : IDockerResolveOptionsProvider
{
    private readonly AsyncLocal<DockerResolveOptions> _dockerResolveOptions;

    public DockerResolveOptionsProvider()
    {
        _dockerResolveOptions = new AsyncLocal<DockerResolveOptions>();
    }

    public void SetDockerResolveOptions(DockerResolveOptions dockerResolveOptions)
    {
        _dockerResolveOptions.Value = dockerResolveOptions;
    }

    public DockerResolveOptions GetDockerResolveOptions()
    {
        return _dockerResolveOptions.Value;
    }
}
