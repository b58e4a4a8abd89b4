/*
 * Builds a git source from parsed lock-file options. FromLock moves "remote" to "uri", the name
 * falls back to the repository part of that URI, and each hyphen in a version is rewritten.
 */
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.DTO;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.BundlerSource;

public sealed class BundlerSourceGit : IBundlerSource
{
    public string Uri;

    public BundlerSourceGit(IDictionary<string, IList<string>> options)
    {
        Uri = options.GetKeyOrDefault("uri");
        Name = options.GetKeyOrDefault("name") ?? GetNameFromUri(Uri);
        var version = options.GetKeyOrDefault("version");
        // The version is trimmed and each hyphen becomes ".pre.", so "1.0-beta" is stored as
        // "1.0.pre.beta".
        Version = version != null ? new GemVersion(version.Trim().Replace("-", ".pre.")) : null;
    }

    private static string GetNameFromUri(string uri)
    {
        // Takes the last path segment up to its first dot: "org/repo.git" gives "repo". A null URI
        // throws here, and ProcessFile reports that as an unreadable lock file.
        var segments = uri.Split('/');
        var repo = segments[^1];
        return repo.Split('.')[0];
    }

    public static IBundlerSource FromLock(IDictionary<string, IList<string>> options)
    {
        var opts = options.RemoveKey("remote", out var remote);
        opts["uri"] = remote;
        return new BundlerSourceGit(opts);
    }

    public string Name { get; set; }
    public GemVersion Version { get; set; }
}
