/*
 * One failure the resolver reports on a node: its reason, category code and details.
 */
namespace Peldera.SourceResolver.Maven.MavenApi;

internal class ResolutionFailure
{
    public string Reason { get; set; }

    public ResolutionFailureCode Code { get; set; }

    public string Details { get; set; }
}
