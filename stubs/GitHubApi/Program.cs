/*
 * Stand-in for the GitHub REST API (api.github.com), which can't be reached here, for the Carthage
 * resolver's Octokit client (its base address is the GithubApiUrl setting). Listens where --urls
 * says; serves the git repositories under the folder named by the setting Repos (--Repos DIR,
 * laid out DIR/<owner>/<repo>, read with the git command on every request), and plain files under
 * the optional setting Files (--Files DIR) at /files/<path> (e.g. Carthage binary specs).
 * Repository ids are the 1-based positions of <owner>/<repo> in ordinal order. Every tag is also
 * a release, published at its commit's date. Only the calls the resolver makes are answered:
 *   GET /repos/{owner}/{repo}                        -> repository (id, name, full_name, default_branch)
 *   GET /repositories/{id}/tags                      -> [{name, commit: {sha}}]
 *   GET /repositories/{id}/branches                  -> [{name, commit: {sha}}]
 *   GET /repositories/{id}/releases                  -> [{id, tag_name, name, published_at}]
 *   GET /repositories/{id}/contents/?ref=R           -> top-level entries at R [{name, path, type, sha, size}]
 *   GET /repos/{owner}/{repo}/contents/{path}?ref=R  -> the file's raw bytes at R
 * An unknown repository, reference or path gives 404 {"message":"Not Found"}.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var repos = app.Configuration["Repos"] ?? throw new InvalidOperationException("Setting Repos is required");
var files = app.Configuration["Files"];

List<string> Names() => Directory.Exists(repos)
    ? Directory.GetDirectories(repos).SelectMany(Directory.GetDirectories)
        .Select(path => Path.GetRelativePath(repos, path).Replace('\\', '/')).Order(StringComparer.Ordinal).ToList()
    : [];

(bool Ok, string Output) Git(string name, params string[] arguments)
{
    var start = new ProcessStartInfo("git") { RedirectStandardOutput = true, RedirectStandardError = true };
    start.ArgumentList.Add("-C");
    start.ArgumentList.Add(Path.Combine(repos, name));
    foreach (var argument in arguments)
    {
        start.ArgumentList.Add(argument);
    }

    using var process = Process.Start(start)!;
    var output = process.StandardOutput.ReadToEnd();
    process.StandardError.ReadToEnd();
    process.WaitForExit();
    return (process.ExitCode == 0, output);
}

IEnumerable<string[]> Refs(string name, string pattern) =>
    Git(name, "for-each-ref", pattern, "--format=%(refname:short) %(*objectname) %(objectname)")
        .Output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries));

// The commit: an annotated tag names the tagged commit before its own object; others have only their object.
string Sha(string[] fields) => fields[1];

IResult NotFound() => Results.Json(new { message = "Not Found" }, statusCode: 404);

string? ById(long id) => Names() is var names && id >= 1 && id <= names.Count ? names[(int)id - 1] : null;

JsonObject Repository(string name) => new()
{
    ["id"] = Names().IndexOf(name) + 1,
    ["name"] = name.Split('/')[1],
    ["full_name"] = name,
    ["owner"] = new JsonObject { ["login"] = name.Split('/')[0], ["id"] = 1 },
    ["private"] = false,
    ["default_branch"] = Git(name, "symbolic-ref", "--short", "HEAD").Output.Trim(),
    ["url"] = $"/repos/{name}"
};

app.MapGet("/repos/{owner}/{repo}", (string owner, string repo) =>
    Names().Contains($"{owner}/{repo}") ? Results.Json(Repository($"{owner}/{repo}")) : NotFound());

app.MapGet("/repositories/{id:long}/tags", (long id) => ById(id) is { } name
    ? Results.Json(new JsonArray(Refs(name, "refs/tags").Select(tag => (JsonNode)new JsonObject
    {
        ["name"] = tag[0], ["commit"] = new JsonObject { ["sha"] = Sha(tag) }
    }).ToArray()))
    : NotFound());

app.MapGet("/repositories/{id:long}/branches", (long id) => ById(id) is { } name
    ? Results.Json(new JsonArray(Refs(name, "refs/heads").Select(branch => (JsonNode)new JsonObject
    {
        ["name"] = branch[0], ["commit"] = new JsonObject { ["sha"] = Sha(branch) }, ["protected"] = false
    }).ToArray()))
    : NotFound());

app.MapGet("/repositories/{id:long}/releases", (long id) => ById(id) is { } name
    ? Results.Json(new JsonArray(Refs(name, "refs/tags").Select((tag, index) => (JsonNode)new JsonObject
    {
        ["id"] = index + 1, ["tag_name"] = tag[0], ["name"] = tag[0], ["draft"] = false, ["prerelease"] = false,
        ["published_at"] = Git(name, "log", "-1", "--format=%cI", tag[0]).Output.Trim()
    }).ToArray()))
    : NotFound());

app.MapGet("/repositories/{id:long}/contents/", (long id, string? @ref) =>
{
    if (ById(id) is not { } name)
    {
        return NotFound();
    }

    var tree = Git(name, "ls-tree", "-l", @ref ?? "HEAD");
    if (!tree.Ok)
    {
        return NotFound();
    }

    // "<mode> <type> <sha> <size>\t<name>"
    return Results.Json(new JsonArray(tree.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line =>
    {
        var (meta, entry) = (line.Split('\t')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries), line.Split('\t')[1]);
        return (JsonNode)new JsonObject
        {
            ["name"] = entry, ["path"] = entry, ["sha"] = meta[2], ["type"] = meta[1] == "blob" ? "file" : "dir",
            ["size"] = meta[3] == "-" ? 0 : long.Parse(meta[3])
        };
    }).ToArray()));
});

app.MapGet("/repos/{owner}/{repo}/contents/{**path}", (string owner, string repo, string path, string? @ref) =>
{
    var name = $"{owner}/{repo}";
    if (!Names().Contains(name))
    {
        return NotFound();
    }

    var start = new ProcessStartInfo("git") { RedirectStandardOutput = true, RedirectStandardError = true };
    foreach (var argument in new[] { "-C", Path.Combine(repos, name), "show", $"{@ref ?? "HEAD"}:{path}" })
    {
        start.ArgumentList.Add(argument);
    }

    using var process = Process.Start(start)!;
    using var content = new MemoryStream();
    process.StandardOutput.BaseStream.CopyTo(content);
    process.WaitForExit();
    return process.ExitCode == 0 ? Results.Bytes(content.ToArray(), "application/vnd.github.v3.raw") : NotFound();
});

app.MapGet("/files/{**path}", (string path) =>
{
    var full = files == null ? null : Path.GetFullPath(Path.Combine(files, path));
    return full != null && full.StartsWith(Path.GetFullPath(files!)) && File.Exists(full)
        ? Results.File(full, "application/octet-stream")
        : NotFound();
});

app.Run();
