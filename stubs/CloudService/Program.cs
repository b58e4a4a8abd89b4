/*
 * STAND-IN of the cloud service that the cloud client (001_ScaAppClient) talks to. It is not the
 * real service and no part of the product: tests start it on 127.0.0.1 (port from --urls or
 * ASPNETCORE_URLS) to run 001's jobs against it. State is kept in memory. Users, authentication
 * providers, policies and licences come from CloudService.data.json, known vulnerabilities from CloudService.advisories.json
 * (folder: setting CloudService:DataPath, default the program's folder). Everything else is computed
 * from what clients send: uploaded scan results are unzipped and matched against the advisories.
 * Settings: CloudService:ScanSeconds (how long a scan stays Scanning after its analysis, default 1),
 * CloudService:FailProject (a project name whose scans end Failed, to try a failed scan).
 * Users marked readOnly are answered 403 Forbidden on every change. Single sign-on: external
 * providers of type SAML sign in on the stand-in's own page (/identity/external/{login}) with a user
 * of the provider's tenant; see browser/xdg-open, a browser stand-in for the CLI's SAML path. Providers of
 * type MasterAccessControl are chosen on the login page behind the tenant page at "/" and sign in their
 * "user" at once, through the authorize callback, back to "/" with the token in the address.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var dataPath = app.Configuration["CloudService:DataPath"] ?? AppContext.BaseDirectory;
var scanSeconds = app.Configuration.GetValue("CloudService:ScanSeconds", 1.0);
var failProject = app.Configuration["CloudService:FailProject"];
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var data = JsonSerializer.Deserialize<CloudData>(File.ReadAllText(Path.Combine(dataPath, "CloudService.data.json")), json)!;
var advisories = JsonSerializer.Deserialize<List<Advisory>>(File.ReadAllText(Path.Combine(dataPath, "CloudService.advisories.json")), json)!;
var tokens = new ConcurrentDictionary<string, Session>();
var projects = new ConcurrentDictionary<Guid, Project>();
var uploads = new ConcurrentDictionary<Guid, Upload>();
var scans = new ConcurrentDictionary<Guid, Scan>();
const StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;

// Every call but sign-in, the provider list and the (signed) upload PUT needs a live bearer token.
app.Use(async (ctx, next) =>
{
    var path = ctx.Request.Path.Value ?? "";
    var open = path == "/" || path.StartsWith("/identity/") || path.StartsWith("/authenticationproviders/") ||
               (path.StartsWith("/api/uploads/") && HttpMethods.IsPut(ctx.Request.Method));
    if (!open)
    {
        var header = ctx.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ") || !tokens.TryGetValue(header[7..], out var session) || session.Expires < DateTime.UtcNow)
        {
            ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
        ctx.Items["tenant"] = session.Tenant;
        if (session.ReadOnly && !HttpMethods.IsGet(ctx.Request.Method))
        {
            ctx.Response.StatusCode = StatusCodes.Status403Forbidden;
            return;
        }
    }
    await next();
});
string TenantOf(HttpContext ctx) => (string)ctx.Items["tenant"]!;
Project? ProjectOf(HttpContext ctx, Guid id) => projects.TryGetValue(id, out var p) && p.Tenant == TenantOf(ctx) ? p : null;
Scan? ScanOf(HttpContext ctx, Guid id) => scans.TryGetValue(id, out var s) && s.Tenant == TenantOf(ctx) ? s : null;
Report? ReportOf(HttpContext ctx, Guid id) => ScanOf(ctx, id) is { Status: "Done" } s ? s.Report : null;

// B1: resource-owner password grant; the tenant comes as acr_values "Tenant:<name>".
app.MapPost("/identity/connect/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["grant_type"] != "password" || form["client_id"] != "sca_resource_owner" ||
        !form["scope"].ToString().Split(' ').Contains("sca_api"))
        return Results.Json(new { error = "invalid_request" }, statusCode: 400);
    var tenant = form["acr_values"].ToString().Split(' ').FirstOrDefault(v => v.StartsWith("Tenant:"))?["Tenant:".Length..];
    var user = data.Users.FirstOrDefault(u => u.Tenant.Equals(tenant, IgnoreCase) && u.Username == form["username"] && u.Password == form["password"]);
    if (user is null)
        return Results.Json(new { error = "invalid_grant", error_description = "invalid username or password" }, statusCode: 400);
    return Results.Json(new Dictionary<string, object> { ["access_token"] = Issue(user), ["token_type"] = "Bearer", ["expires_in"] = 3600, ["scope"] = "sca_api" });
});
string Issue(User user)
{
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = new Session(user.Tenant, user.Username, DateTime.UtcNow.AddHours(1), user.ReadOnly);
    return token;
}

// B1 SSO: the external login sends the browser to the provider's sign-in page; signing in there as a
// user of the provider's tenant redirects to the client's redirect_uri with the token in the address.
var logins = new ConcurrentDictionary<string, (AuthProvider Provider, string RedirectUrl)>();
app.MapPost("/identity/externalLogin", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (data.AuthenticationProviders.FirstOrDefault(p => p.Active && p.IsExternal && p.Id.ToString() == form["providerid"]) is not { } provider)
        return Results.BadRequest(new { message = $"Unknown provider {form["providerid"]}" });
    var login = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    logins[login] = (provider, form["redirectUrl"].ToString());
    return Results.Redirect($"/identity/external/{login}");
});
app.MapGet("/identity/external/{login}", (string login) => logins.TryGetValue(login, out var l)
    ? Results.Content($"<html><body><h1>{l.Provider.Name}</h1><form method=\"post\"><input name=\"username\"/>" +
                      "<input name=\"password\" type=\"password\"/><button>Sign in</button></form></body></html>", "text/html")
    : Results.NotFound());
app.MapPost("/identity/external/{login}", async (string login, HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (!logins.TryGetValue(login, out var l)) return Results.NotFound();
    if (data.Users.FirstOrDefault(u => u.Tenant.Equals(l.Provider.Tenant, IgnoreCase) && u.Username == form["username"] && u.Password == form["password"]) is not { } user)
        return Results.Content("<html><body>Wrong user name or password</body></html>", "text/html", statusCode: 401);
    logins.TryRemove(login, out _);
    // redirectUrl is the authorize callback; its redirect_uri (http://localhost:8084/#/successLogin?) comes unencoded.
    var query = l.RedirectUrl[(l.RedirectUrl.IndexOf('?') + 1)..].Split('&').Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
    string Random() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    return Results.Redirect($"{query["redirect_uri"]}id_token={Random()}&access_token={Issue(user)}&token_type=Bearer&expires_in=3600" +
                            $"&scope={query.GetValueOrDefault("scope")}&state={query.GetValueOrDefault("state")}&session_state={Random()}");
});

// B1 SSO, master access control: the tenant page (and, with the token in the address, the app), the login page
// with the tenant's providers, and the authorize callback, which needs the login page's cookie.
app.MapGet("/", (string? access_token) => Results.Content(access_token is null
    ? "<html><body><form action=\"/identity/login\"><input id=\"txtTenant\" name=\"tenant\"/><button id=\"btnLoginSubmit\">Continue</button></form></body></html>"
    : "<html><body><div id=\"app\">Signed in</div></body></html>", "text/html"));
app.MapGet("/identity/login", (HttpContext ctx, string? tenant) =>
{
    ctx.Response.Cookies.Append("idsrv.session", Convert.ToHexString(RandomNumberGenerator.GetBytes(16)));
    return Results.Content("<html><body><form method=\"post\">" + string.Concat(data.AuthenticationProviders
        .Where(p => p.Active && p.ProviderType == "MasterAccessControl" && p.Tenant.Equals(tenant, IgnoreCase))
        .Select(p => $"<button name=\"providerid\" value=\"{p.Id}\">{p.Name}</button>")) + "</form></body></html>", "text/html");
});
app.MapPost("/identity/login", async (HttpRequest request) =>
{
    // The provider's page goes on by itself after a second, as a user would, once the client watches the requests.
    var form = await request.ReadFormAsync();
    return Results.Content("<html><head><meta http-equiv=\"refresh\" content=\"1;url=/identity/connect/authorize/callback?client_id=sca_app" +
                           $"&response_type=id_token%20token&scope=openid%20sca_api&state={Convert.ToHexString(RandomNumberGenerator.GetBytes(8))}" +
                           $"&providerid={form["providerid"]}\"></head><body>Signing in</body></html>", "text/html");
});
app.MapGet("/identity/connect/authorize/callback", (HttpRequest request, string? providerid, string? scope, string? state) =>
{
    if (!request.Cookies.ContainsKey("idsrv.session") ||
        data.AuthenticationProviders.FirstOrDefault(p => p.Active && p.ProviderType == "MasterAccessControl" && p.Id.ToString() == providerid) is not { } provider ||
        data.Users.FirstOrDefault(u => u.Tenant.Equals(provider.Tenant, IgnoreCase) && u.Username == provider.User) is not { } user)
        return Results.Unauthorized();
    string Random() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    return Results.Redirect($"/?id_token={Random()}&access_token={Issue(user)}&token_type=Bearer&expires_in=3600" +
                            $"&scope={Uri.EscapeDataString(scope ?? "")}&state={state}&session_state={Random()}");
});

app.MapGet("/authenticationproviders/{tenant}", (string tenant) =>
    data.Users.Any(u => u.Tenant.Equals(tenant, IgnoreCase))
        ? Results.Ok(data.AuthenticationProviders.Where(p => p.Tenant.Equals(tenant, IgnoreCase))
            .Select(p => new { p.Id, p.Name, p.Active, p.ProviderId, p.IsExternal, p.ProviderType }))
        : Results.NotFound());

// B2: projects of the caller's tenant.
object ProjectView(Project p) => new { p.Id, p.Name, p.AssignedTeams, p.Tags, p.CreatedOn };
app.MapGet("/risk-management/projects", (HttpContext ctx, string? name) =>
    projects.Values.FirstOrDefault(p => p.Tenant == TenantOf(ctx) && p.Name == name) is { } project
        ? Results.Ok(ProjectView(project)) : Results.NotFound());
app.MapPost("/risk-management/projects", (HttpContext ctx, ProjectBody body) =>
{
    if (string.IsNullOrWhiteSpace(body.Name)) return Results.BadRequest(new { message = "Name is required" });
    lock (projects)
    {
        if (projects.Values.Any(p => p.Tenant == TenantOf(ctx) && p.Name == body.Name))
            return Results.Conflict(new { message = $"Project {body.Name} already exists" });
        var project = new Project(Guid.NewGuid(), TenantOf(ctx), body.Name, DateTime.UtcNow)
            { AssignedTeams = body.AssignedTeams ?? [], Tags = body.Tags ?? new() };
        projects[project.Id] = project;
        return Results.Created($"/risk-management/projects/{project.Id}", ProjectView(project));
    }
});
app.MapPut("/risk-management/projects/{id:guid}", (HttpContext ctx, Guid id, ProjectBody body) =>
{
    if (ProjectOf(ctx, id) is not { } project) return Results.NotFound();
    project.AssignedTeams = body.AssignedTeams ?? [];
    project.Tags = body.Tags ?? new();
    return Results.NoContent();
});

// B3: a signed upload URL, the PUT of the zip to it, and the scan of that upload.
app.MapPost("/api/uploads", (HttpContext ctx) =>
{
    var upload = new Upload(Guid.NewGuid(), TenantOf(ctx), Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
        $"{ctx.Request.Scheme}://{ctx.Request.Host}/api/uploads/", ctx.Request.Headers["CX-SCA-CLI-VERSION"].ToString());
    uploads[upload.Id] = upload;
    return Results.Ok(new { url = $"{upload.Url}?signature={upload.Signature}" });
});
app.MapPut("/api/uploads/{id:guid}", async (HttpContext ctx, Guid id, string? signature) =>
{
    if (!uploads.TryGetValue(id, out var upload) || upload.Signature != signature) return Results.StatusCode(403);
    using var content = new MemoryStream();
    await ctx.Request.Body.CopyToAsync(content);
    upload.Content = content.ToArray();
    return Results.Ok();
});
app.MapPost("/api/scans", (HttpContext ctx, ScanBody body) =>
{
    if (!Guid.TryParse(body.Project?.Id, out var projectId) || ProjectOf(ctx, projectId) is null)
        return Results.NotFound(new { message = $"Project {body.Project?.Id} not found" });
    if (body.Project!.Type != "rm-project") return Results.BadRequest(new { message = $"Unknown project type {body.Project.Type}" });
    var upload = uploads.Values.FirstOrDefault(u => u.Tenant == TenantOf(ctx) && u.Url == body.Project.Handler?.Url);
    if (upload?.Content is not { } zip) return Results.BadRequest(new { message = $"Nothing was uploaded to {body.Project.Handler?.Url}" });
    var scan = new Scan(Guid.NewGuid(), TenantOf(ctx), projectId, body.Tags ?? new(), zip);
    scans[scan.Id] = scan;
    _ = Task.Run(async () =>
    {
        try
        {
            if (projects[projectId].Name == failProject) throw new InvalidDataException($"The analysis of project {failProject} failed");
            scan.Report = Analyze(zip, scan.Id);
            await Task.Delay(TimeSpan.FromSeconds(scanSeconds));
            scan.Status = "Done";
        }
        catch (Exception e)
        {
            scan.Message = e.Message;
            scan.Status = "Failed";
        }
    });
    return Results.Created($"/api/scans/{scan.Id}", new { id = scan.Id });
});

// The scan as created: its project, tags, status and the entries of its upload (name: bytes).
app.MapGet("/api/scans/{id:guid}", (HttpContext ctx, Guid id) =>
{
    if (ScanOf(ctx, id) is not { } scan) return Results.NotFound();
    using var archive = new ZipArchive(new MemoryStream(scan.Upload));
    return Results.Ok(new { scan.Id, Project = new { Id = scan.ProjectId }, scan.Tags, Status = scan.Status, Files = archive.Entries.ToDictionary(e => e.FullName, e => e.Length) });
});

// B4, B5: status, summary, warnings and container counters of a scan's risk report.
app.MapGet("/risk-management/scans/{id:guid}/status", (HttpContext ctx, Guid id) =>
    ScanOf(ctx, id) is { } scan ? Results.Ok(new { name = scan.Status, message = scan.Message }) : Results.NotFound());
app.MapGet("/risk-management/riskReports/{id:guid}/summary", (HttpContext ctx, Guid id) =>
{
    if (ReportOf(ctx, id) is not { } r) return Results.NotFound();
    int Count(IEnumerable<Finding> findings, string severity) => findings.Count(f => f.Severity == severity);
    return Results.Ok(new
    {
        RiskReportId = id.ToString(),
        HighVulnerabilityCount = Count(r.Vulnerabilities, "High"),
        MediumVulnerabilityCount = Count(r.Vulnerabilities, "Medium"),
        LowVulnerabilityCount = Count(r.Vulnerabilities, "Low"),
        TotalPackages = r.Packages.Count,
        DirectPackages = r.Packages.Count(p => p.IsDirect),
        r.CreatedOn,
        HighContainersVulnerabilityCount = Count(r.ContainerVulnerabilities, "High"),
        MediumContainersVulnerabilityCount = Count(r.ContainerVulnerabilities, "Medium"),
        LowContainersVulnerabilityCount = Count(r.ContainerVulnerabilities, "Low"),
        UnknownContainersVulnerabilityCount = r.ContainerVulnerabilities.Count(f => f.Severity is not ("High" or "Medium" or "Low"))
    });
});
app.MapGet("/risk-management/riskReports/{id:guid}/warnings", (HttpContext ctx, Guid id) =>
    ReportOf(ctx, id) is { } r
        ? Results.Ok(r.Warnings.Select(w => new { WarningCode = w.Key, AffectedFiles = w.Value }))
        : Results.NotFound());
app.MapGet("/risk-management/containersCounters/vulnerabilities/{id:guid}", (HttpContext ctx, Guid id) =>
    ReportOf(ctx, id) is { } r
        ? Results.Ok(new
        {
            HighVulnerabilityCount = r.ContainerVulnerabilities.Count(f => f.Severity == "High"),
            MediumVulnerabilityCount = r.ContainerVulnerabilities.Count(f => f.Severity == "Medium"),
            LowVulnerabilityCount = r.ContainerVulnerabilities.Count(f => f.Severity == "Low"),
            UnknownVulnerabilityCount = r.ContainerVulnerabilities.Count(f => f.Severity is not ("High" or "Medium" or "Low"))
        })
        : Results.NotFound());

// B5: the one GraphQL field served, containerVulnerabilities(scanId, take, skip) { totalCount items { … } }.
app.MapPost("/graphql/graphql", (HttpContext ctx, GraphQLBody body) =>
{
    IResult Error(string message) => Results.Json(new { data = (object?)null, errors = new[] { new { message } } });
    var field = Regex.Match(body.Query ?? "", @"containerVulnerabilities\s*\(([^)]*)\)\s*\{(.*)\}", RegexOptions.Singleline);
    if (!field.Success) return Error("Only the containerVulnerabilities query is served");
    var arguments = new Dictionary<string, string?>();
    foreach (Match argument in Regex.Matches(field.Groups[1].Value, @"(\w+)\s*:\s*(\$\w+|""[^""]*""|[\w.-]+)"))
    {
        var value = argument.Groups[2].Value;
        arguments[argument.Groups[1].Value] = value.StartsWith('$')
            ? body.Variables?.GetValueOrDefault(value[1..]) is { } v ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()) : null
            : value.Trim('"');
    }
    if (!Guid.TryParse(arguments.GetValueOrDefault("scanId"), out var scanId) || ReportOf(ctx, scanId) is not { } report)
        return Error($"Scan {arguments.GetValueOrDefault("scanId")} not found");
    var skip = int.TryParse(arguments.GetValueOrDefault("skip"), out var s) ? s : 0;
    var take = int.TryParse(arguments.GetValueOrDefault("take"), out var t) ? t : int.MaxValue;
    var selection = field.Groups[2].Value;
    var result = new Dictionary<string, object?>();
    if (Regex.IsMatch(selection, @"\btotalCount\b")) result["totalCount"] = report.ContainerVulnerabilities.Count;
    if (Regex.Match(selection, @"\bitems\s*\{([^}]*)\}") is { Success: true } items)
    {
        var fields = items.Groups[1].Value.Split([' ', ',', '\n', '\r', '\t'], StringSplitOptions.RemoveEmptyEntries);
        var known = new Dictionary<string, Func<Finding, object?>>
        {
            ["cve"] = f => f.Id, ["severity"] = f => f.Severity, ["packageName"] = f => f.Package.Name,
            ["packageVersion"] = f => f.Package.Version, ["imageName"] = f => f.Package.Image
        };
        if (fields.FirstOrDefault(f => !known.ContainsKey(f)) is { } unknown) return Error($"Cannot query field \"{unknown}\"");
        result["items"] = report.ContainerVulnerabilities.Skip(skip).Take(take).Select(f => fields.ToDictionary(n => n, n => known[n](f)));
    }
    return Results.Json(new { data = new { containerVulnerabilities = result } });
});

// B6: report export; Csv comes as a zip of one csv per data type, CycloneDx as a bill of materials.
app.MapGet("/risk-management/risk-reports/{id:guid}/export", (HttpContext ctx, Guid id) =>
{
    if (ReportOf(ctx, id) is not { } r) return Results.NotFound();
    var requested = ctx.Request.Query["dataType[]"].Where(v => v is not null).Select(v => v!).ToList();
    var types = requested.Count == 0 || requested.Contains("All", StringComparer.OrdinalIgnoreCase)
        ? ["Packages", "Vulnerabilities", "Licenses"]
        : requested.Select(v => new[] { "Packages", "Vulnerabilities", "Licenses" }.FirstOrDefault(k => k.Equals(v, IgnoreCase))).OfType<string>().ToList();
    var tables = types.ToDictionary(k => k, k => Table(r, k));
    var format = ctx.Request.Query["format"].ToString();
    return format switch
    {
        "Json" => Results.Bytes(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>(tables.Select(
            t => KeyValuePair.Create(JsonNamingPolicy.CamelCase.ConvertName(t.Key), (object)t.Value.Rows.Select(row => t.Value.Header.Zip(row).ToDictionary(c => c.First, c => c.Second)))))
            { ["scanId"] = id, ["createdOn"] = r.CreatedOn }, json), "application/json"),
        "Xml" => Results.Bytes(Encoding.UTF8.GetBytes(new XElement("RiskReport", new XAttribute("scanId", id), tables.Select(t =>
            new XElement(t.Key, t.Value.Rows.Select(row => new XElement(t.Key.TrimEnd('s').Replace("Vulnerabilitie", "Vulnerability"),
                t.Value.Header.Zip(row).Select(c => new XAttribute(c.First, c.Second ?? "")))))))
            .ToString()), "text/xml"),
        "Csv" => Results.Bytes(CsvZip(tables), "application/zip"),
        "Pdf" => Results.Bytes(Pdf(new[] { $"Risk report {id}", $"Created {r.CreatedOn:u}" }.Concat(tables.SelectMany(t =>
            new[] { "", t.Key, string.Join(" | ", t.Value.Header) }.Concat(t.Value.Rows.Select(row => string.Join(" | ", row)))))), "application/pdf"),
        "CycloneDxJson" => Results.Bytes(JsonSerializer.SerializeToUtf8Bytes(new
        {
            bomFormat = "CycloneDX", specVersion = "1.4", serialNumber = $"urn:uuid:{id}", version = 1,
            metadata = new { timestamp = r.CreatedOn },
            components = r.Packages.Select(p => new
            {
                type = "library", name = p.Name, version = p.Version, purl = p.Purl,
                licenses = LicenseOf(p) is { } l ? new[] { new { license = new { id = l } } } : []
            }),
            vulnerabilities = r.Vulnerabilities.Select(v => new { id = v.Id, ratings = new[] { new { severity = v.Severity.ToLowerInvariant() } }, affects = new[] { new { @ref = v.Package.Purl } } })
        }, json), "application/json"),
        "CycloneDxXml" => Results.Bytes(Encoding.UTF8.GetBytes(CycloneDxXml(r, id).ToString()), "text/xml"),
        _ => Results.BadRequest(new { message = $"Unknown format {format}" })
    };
});

// B7: the tenant's policies evaluated on the report.
app.MapGet("/policy-management/policy-evaluation", (HttpContext ctx, Guid reportId) =>
{
    if (ReportOf(ctx, reportId) is not { } r) return Results.NotFound();
    bool Violated(PolicyRule rule) =>
        (rule.Severity is { } severity && r.Vulnerabilities.Count(v => v.Severity.Equals(severity, IgnoreCase)) >= (rule.MinCount ?? 1)) ||
        (rule.Package is { } package && r.Packages.Any(p => p.Name.Equals(package, IgnoreCase))) ||
        (rule.License is { } license && r.Packages.Any(p => license.Equals(LicenseOf(p), IgnoreCase)));
    return Results.Ok(data.Policies.Where(p => p.Tenant == TenantOf(ctx)).Select(p => new
    {
        p.Id, p.Name, p.Description,
        IsViolated = p.Rules.Any(Violated),
        Rules = p.Rules.Select(rule => new { rule.Id, rule.Name, IsViolated = Violated(rule) }),
        Actions = new { p.BreakBuild }
    }));
});

// B8: project settings.
app.MapGet("/settings/projects/{id:guid}", (HttpContext ctx, Guid id) =>
    ProjectOf(ctx, id) is { } p ? Results.Ok(p.Settings) : Results.NotFound());
app.MapPut("/settings/projects/{id:guid}", (HttpContext ctx, Guid id, ProjectSettings settings) =>
{
    if (ProjectOf(ctx, id) is not { } p) return Results.NotFound();
    p.Settings = settings;
    return Results.NoContent();
});

app.Run();

// Unzips an upload: packages (unique per ecosystem, name and version) from the resolver results,
// warnings for manifests not fully resolved, and advisory matches for packages and container packages.
Report Analyze(byte[] zip, Guid scanId)
{
    using var archive = new ZipArchive(new MemoryStream(zip));
    var resultsEntry = archive.GetEntry(".dormevia-results.json") ?? throw new InvalidDataException("The upload holds no .dormevia-results.json");
    var packages = new Dictionary<(string, string, string?), PackageRow>();
    var warnings = new Dictionary<string, List<string>>();
    using (var results = JsonDocument.Parse(resultsEntry.Open()))
    {
        foreach (var result in Items(results.RootElement, "DependencyResolutionResults"))
        {
            var file = Str(result, "PackageManagerFile") ?? "";
            var status = Str(result, "DependencyResolverStatus");
            if (status is not null and not "FullResults")
                (warnings.TryGetValue(status, out var files) ? files : warnings[status] = []).Add(file);
            foreach (var dependency in Items(result, "Dependencies"))
            {
                if (Get(dependency, "Id") is not { } id || Str(id, "Name") is not { } name) continue;
                var ecosystem = Ecosystem(Str(dependency, "ResolvingModuleType") ?? Str(result, "ResolvingModuleType"));
                var key = (ecosystem, name, Str(id, "Version"));
                var row = packages.TryGetValue(key, out var known) ? known : packages[key] = new PackageRow(ecosystem, name, key.Item3, null);
                row.IsDirect |= Get(dependency, "IsDirect")?.ValueKind == JsonValueKind.True;
                row.Files.Add(file);
            }
        }
    }

    var containerPackages = new List<PackageRow>();
    if (archive.GetEntry(".dormevia-container-results.json") is { } containerEntry)
    {
        using var containers = JsonDocument.Parse(containerEntry.Open());
        var images = Items(containers.RootElement, "ContainerImages").ToDictionary(
            i => Str(i, "ImageId") ?? "", i => $"{Str(i, "ImageName")}:{Str(i, "ImageTag")}");
        containerPackages.AddRange(Items(containers.RootElement, "ContainerPackages").Select(p => new PackageRow(
            Str(p, "Type") ?? "", Str(p, "Name") ?? "", Str(p, "Version"), images.GetValueOrDefault(Str(p, "ImageId") ?? ""))));
    }

    List<Finding> Match(IEnumerable<PackageRow> rows) =>
        rows.SelectMany(p => advisories.Where(a => a.Affects(p)).Select(a => new Finding(a.Id, a.Severity, a.Fixed, p))).ToList();
    return new Report(scanId, DateTime.UtcNow, packages.Values.ToList(), Match(packages.Values), Match(containerPackages), warnings);
}

// Resolver module → advisory ecosystem.
static string Ecosystem(string? module) => module?.ToLowerInvariant() switch
{
    "npm" or "yarn" => "npm",
    "maven" or "gradle" or "sbt" or "ivy" => "maven",
    "pip" or "poetry" => "pypi",
    "nuget" or "unity" => "nuget",
    "composer" => "packagist",
    "gomodules" => "golang",
    "rubygems" => "gem",
    { } other => other,
    null => "unknown"
};

static JsonElement? Get(JsonElement element, string name) =>
    element.ValueKind == JsonValueKind.Object
        ? element.EnumerateObject().Where(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(p => (JsonElement?)p.Value).FirstOrDefault()
        : null;
static string? Str(JsonElement element, string name) => Get(element, name) is { ValueKind: JsonValueKind.String } v ? v.GetString() : null;
static IEnumerable<JsonElement> Items(JsonElement element, string name) =>
    Get(element, name) is { ValueKind: JsonValueKind.Array } v ? v.EnumerateArray().ToList() : [];

string? LicenseOf(PackageRow p) => data.Licenses.GetValueOrDefault($"{p.Ecosystem}:{p.Name}");

(string[] Header, List<string?[]> Rows) Table(Report r, string type) => type switch
{
    "Packages" => (["ecosystem", "name", "version", "direct", "license", "vulnerabilities", "files"],
        r.Packages.Select(p => new[] { p.Ecosystem, p.Name, p.Version, p.IsDirect.ToString(), LicenseOf(p),
            r.Vulnerabilities.Count(v => v.Package == p).ToString(), string.Join(";", p.Files) }).ToList()),
    "Vulnerabilities" => (["id", "severity", "package", "version", "fixedVersion"],
        r.Vulnerabilities.Select(v => new[] { v.Id, v.Severity, v.Package.Name, v.Package.Version, v.Fixed }).ToList()),
    _ => (["license", "packages"], r.Packages.GroupBy(p => LicenseOf(p) ?? "Unknown")
        .Select(g => new string?[] { g.Key, g.Count().ToString() }).ToList())
};

static byte[] CsvZip(Dictionary<string, (string[] Header, List<string?[]> Rows)> tables)
{
    static string Cell(string? value) => value is not null && value.IndexOfAny([',', '"', '\n']) >= 0 ? $"\"{value.Replace("\"", "\"\"")}\"" : value ?? "";
    using var zip = new MemoryStream();
    using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
    {
        foreach (var (name, table) in tables)
        {
            using var writer = new StreamWriter(archive.CreateEntry($"{name}.csv").Open());
            foreach (var row in table.Rows.Prepend(table.Header)) writer.WriteLine(string.Join(",", row.Select(Cell)));
        }
    }
    return zip.ToArray();
}

static XElement CycloneDxXml(Report r, Guid id)
{
    XNamespace ns = "http://cyclonedx.org/schema/bom/1.4";
    return new XElement(ns + "bom", new XAttribute("serialNumber", $"urn:uuid:{id}"), new XAttribute("version", 1),
        new XElement(ns + "metadata", new XElement(ns + "timestamp", r.CreatedOn.ToString("o"))),
        new XElement(ns + "components", r.Packages.Select(p => new XElement(ns + "component", new XAttribute("type", "library"),
            new XElement(ns + "name", p.Name), new XElement(ns + "version", p.Version ?? ""), new XElement(ns + "purl", p.Purl)))),
        new XElement(ns + "vulnerabilities", r.Vulnerabilities.Select(v => new XElement(ns + "vulnerability",
            new XElement(ns + "id", v.Id),
            new XElement(ns + "ratings", new XElement(ns + "rating", new XElement(ns + "severity", v.Severity.ToLowerInvariant()))),
            new XElement(ns + "affects", new XElement(ns + "target", new XElement(ns + "ref", v.Package.Purl)))))));
}

// A one-page PDF 1.4 of text lines (Helvetica), with a correct cross-reference table.
static byte[] Pdf(IEnumerable<string> lines)
{
    var all = lines.Select(l => Regex.Replace(l, @"[^\x20-\x7E]", "?").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).ToList();
    var shown = all.Count > 56 ? all.Take(55).Append($"... {all.Count - 55} more lines").ToList() : all;
    var text = "BT /F1 10 Tf 40 800 Td 14 TL\n" + string.Concat(shown.Select(l => $"({l}) Tj T*\n")) + "ET";
    string[] objects =
    [
        "<< /Type /Catalog /Pages 2 0 R >>",
        "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
        "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
        "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
        $"<< /Length {text.Length} >>\nstream\n{text}\nendstream"
    ];
    var pdf = new StringBuilder("%PDF-1.4\n");
    var offsets = new List<int>();
    for (var i = 0; i < objects.Length; i++)
    {
        offsets.Add(pdf.Length);
        pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
    }
    var xref = pdf.Length;
    pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
    foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
    pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
    return Encoding.ASCII.GetBytes(pdf.ToString());
}

record Session(string Tenant, string Username, DateTime Expires, bool ReadOnly);
record User(string Tenant, string Username, string Password, bool ReadOnly = false);
record AuthProvider(string Tenant, int Id, string Name, bool Active, int? ProviderId, bool IsExternal, string ProviderType, string? User = null);
record PolicyRule(Guid Id, string Name, string? Severity, int? MinCount, string? Package, string? License);
record Policy(string Tenant, Guid Id, string Name, string? Description, bool BreakBuild, List<PolicyRule> Rules);
record CloudData(List<User> Users, List<AuthProvider> AuthenticationProviders, List<Policy> Policies, Dictionary<string, string> Licenses);
record ProjectBody(string? Name, List<string>? AssignedTeams, Dictionary<string, string?>? Tags);
record ScanBody(ScanProjectBody? Project, Dictionary<string, string>? Tags);
record ScanProjectBody(string? Id, string? Type, HandlerBody? Handler);
record HandlerBody(string? Url);
record GraphQLBody(string? Query, Dictionary<string, JsonElement>? Variables);
record ProjectSettings(bool? EnableExploitablePath, string? PythonVersion);
record Finding(string Id, string Severity, string? Fixed, PackageRow Package);
record Report(Guid ScanId, DateTime CreatedOn, List<PackageRow> Packages, List<Finding> Vulnerabilities,
    List<Finding> ContainerVulnerabilities, Dictionary<string, List<string>> Warnings);

record Project(Guid Id, string Tenant, string Name, DateTime CreatedOn)
{
    public List<string> AssignedTeams { get; set; } = [];
    public Dictionary<string, string?> Tags { get; set; } = new();
    public ProjectSettings Settings { get; set; } = new(null, null);
}

record Upload(Guid Id, string Tenant, string Signature, string UrlBase, string CliVersion)
{
    public string Url => UrlBase + Id;
    public byte[]? Content { get; set; }
}

record Scan(Guid Id, string Tenant, Guid ProjectId, Dictionary<string, string> Tags, byte[] Upload)
{
    public volatile string Status = "Scanning";
    public string? Message { get; set; }
    public Report? Report { get; set; }
}

// Image is set for container packages. Reference equality: one row per package.
class PackageRow(string ecosystem, string name, string? version, string? image)
{
    public string Ecosystem { get; } = ecosystem;
    public string Name { get; } = name;
    public string? Version { get; } = version;
    public string? Image { get; } = image;
    public bool IsDirect { get; set; }
    public HashSet<string> Files { get; } = [];
    public string Purl => $"pkg:{Ecosystem}/{Name}@{Version}";
}

// A known vulnerability of a package: versions from Introduced (default: all) up to, not including, Fixed.
record Advisory(string Id, string Ecosystem, string Package, string? Introduced, string? Fixed, string Severity)
{
    public bool Affects(PackageRow p) =>
        p.Ecosystem.Equals(Ecosystem, StringComparison.OrdinalIgnoreCase) && p.Name.Equals(Package, StringComparison.OrdinalIgnoreCase) &&
        p.Version is { } v && Compare(v, Introduced ?? "0") >= 0 && (Fixed is null || Compare(v, Fixed) < 0);

    // Compares digit runs as numbers and letter runs as text, e.g. 1.2.10 > 1.2.9 and 1.1.1n > 1.1.1k.
    private static int Compare(string a, string b)
    {
        var x = Regex.Matches(a, @"\d+|[A-Za-z]+").Select(m => m.Value).ToList();
        var y = Regex.Matches(b, @"\d+|[A-Za-z]+").Select(m => m.Value).ToList();
        for (var i = 0; i < Math.Max(x.Count, y.Count); i++)
        {
            var (l, r) = (i < x.Count ? x[i] : "0", i < y.Count ? y[i] : "0");
            var c = long.TryParse(l, out var ln) && long.TryParse(r, out var rn) ? ln.CompareTo(rn) : string.CompareOrdinal(l, r);
            if (c != 0) return c;
        }
        return 0;
    }
}
