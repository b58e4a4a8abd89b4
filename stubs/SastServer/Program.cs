/*
 * Stand-in for the SAST server that the resolver's SAST correlation (stubs/PelderaShared/Sast)
 * fetches results from. Listens where --urls says (e.g. http://127.0.0.1:5099); its data is a JSON
 * file named by the setting DataFile (--DataFile path), read on every request:
 *   {"users":[{"name":"alice","password":"pw"}],
 *    "projects":[{"id":"101","name":"app","scans":[{"id":"1","scanDate":"2024-01-01T00:00:00Z","results":[...]}]}]}
 * Protocol (REST + JSON):
 *   POST /api/v1/auth/token {"grantType":"password","username","password"} -> {"accessToken","tokenType":"Bearer"}; 401 wrong credentials
 *   GET  /api/v1/projects (Bearer token) -> [{"id","name"}]
 *   GET  /api/v1/projects/{id}/results/latest (Bearer token) -> {"projectId","projectName","scanId","scanDate","results"}; 404 none
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var dataFile = app.Configuration["DataFile"] ?? throw new InvalidOperationException("Setting DataFile is required");
var tokens = new ConcurrentDictionary<string, string>();

JsonNode Data() => JsonNode.Parse(File.ReadAllText(dataFile));
JsonArray Projects() => Data()["projects"]?.AsArray() ?? new JsonArray();
bool Authorized(HttpRequest request) =>
    request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ") && tokens.ContainsKey(header[7..]);

app.MapPost("/api/v1/auth/token", (JsonObject login) =>
{
    if ((string)login["grantType"] != "password")
    {
        return Results.BadRequest(new { error = "unsupported_grant_type" });
    }

    var user = Data()["users"]?.AsArray().FirstOrDefault(u =>
        (string)u["name"] == (string)login["username"] && (string)u["password"] == (string)login["password"]);
    if (user == null)
    {
        return Results.Unauthorized();
    }

    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    tokens[token] = (string)user["name"];
    return Results.Ok(new { accessToken = token, tokenType = "Bearer" });
});

app.MapGet("/api/v1/projects", (HttpRequest request) =>
    Authorized(request)
        ? Results.Ok(Projects().Select(p => new { id = (string)p["id"], name = (string)p["name"] }))
        : Results.Unauthorized());

app.MapGet("/api/v1/projects/{id}/results/latest", (HttpRequest request, string id) =>
{
    if (!Authorized(request))
    {
        return Results.Unauthorized();
    }

    var project = Projects().FirstOrDefault(p => (string)p["id"] == id);
    var scan = project?["scans"]?.AsArray().MaxBy(s => DateTimeOffset.Parse((string)s["scanDate"]));
    if (scan == null)
    {
        return Results.NotFound();
    }

    return Results.Json(new JsonObject
    {
        ["projectId"] = id,
        ["projectName"] = (string)project["name"],
        ["scanId"] = (string)scan["id"],
        ["scanDate"] = (string)scan["scanDate"],
        ["results"] = scan["results"]?.DeepClone()
    });
});

app.Run();
