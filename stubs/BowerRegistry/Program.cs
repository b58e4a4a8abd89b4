/*
 * Stand-in for the Bower registry (registry.bower.io), which can't be reached here, for the bower
 * command the Bower resolver runs (`bower info <name>#<range> --json`); a project's .bowerrc points
 * bower at it with {"registry": "http://127.0.0.1:<port>"}. Listens where --urls says; serves the
 * packages whose git repositories lie under the folder named by the setting Repos (--Repos DIR,
 * laid out DIR/<name>, versions as tags such as v1.2.0, each with its bower.json). Only the
 * lookup bower makes is answered:
 *   GET /packages/{name}  -> {"name": name, "url": "DIR/<name>"}  (bower then reads the repository
 *                            itself, with git, as a local git endpoint)
 * An unknown package gives 404, which bower reports as "Package <name> not found".
 */
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var repos = app.Configuration["Repos"] ?? throw new InvalidOperationException("Setting Repos is required");

app.MapGet("/packages/{name}", (string name) =>
{
    var path = Path.GetFullPath(Path.Combine(repos, name));
    return name.IndexOfAny(['/', '\\']) < 0 && Directory.Exists(Path.Combine(path, ".git"))
        ? Results.Json(new JsonObject { ["name"] = name, ["url"] = path })
        : Results.NotFound();
});

app.Run();
