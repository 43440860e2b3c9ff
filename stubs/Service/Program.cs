// Stand-in for the app's web service and web-asset host: login, projects, access codes, bundles, feedback uploads and web assets, from the JSON files in data/.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:58405");

var options = new ConfigurationBuilder().AddCommandLine(args).Build();
string dataDir = Path.GetFullPath(options["data"] ?? Environment.GetEnvironmentVariable("STANDIN_SERVICE_DATA")
    ?? typeof(User).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "DataDir").Value);
string receivedDir = options["received"] ?? Directory.CreateTempSubdirectory("standin-service-").FullName;
Directory.CreateDirectory(receivedDir);

var users = Read<List<User>>("users.json");
var projects = Read<List<Project>>("projects.json");
int minAppVersion = Read<JsonElement>("service.json").GetProperty("minAppVersion").GetInt32();
var sessions = new ConcurrentDictionary<string, (User User, DateTime Expires)>();
const int SessionSeconds = 14 * 24 * 3600;
int receivedCount = 0;
var contentTypes = new FileExtensionContentTypeProvider();

var app = builder.Build();

app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} {ctx.Response.StatusCode}");
});

app.Use(async (ctx, next) =>
{
    string header = ctx.Request.Headers["App-Version"];
    int dash = header?.LastIndexOf('-') ?? -1;
    if (header != null && (dash <= 0 || !int.TryParse(header[..dash], out int code) || code < minAppVersion))
        await Error(426, "Error_NewAppVersionRequired").ExecuteAsync(ctx);
    else
        await next();
});

app.MapPost("/Token", async (HttpRequest req) =>
{
    var form = await req.ReadFormAsync();
    if (form["grant_type"] != "password")
        return Error(400, "unsupported_grant_type");
    var user = users.FirstOrDefault(u => string.Equals(u.AuthName, form["username"], StringComparison.OrdinalIgnoreCase) && u.Password == form["password"]);
    if (user == null)
        return Error(400, "invalid_grant");
    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
    sessions[token] = (user, DateTime.UtcNow.AddSeconds(SessionSeconds));
    return Results.Json(new { access_token = token, token_type = "bearer", expires_in = SessionSeconds.ToString(), authName = user.AuthName, userName = user.UserName, roles = user.Roles });
});

app.MapGet("/api/Project/Projects", (HttpRequest req) =>
{
    string auth = req.Headers.Authorization;
    string token = auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim() : null;
    if (token == null || !sessions.TryGetValue(token, out var session) || session.Expires < DateTime.UtcNow)
        return Error(401, "Http_401");
    return Results.Json(new { list = projects.Where(p => session.User.Companies.Contains(p.CompanyId)) });
});

app.MapGet("/api/Public/Project/{id:int}/{code?}", (int id, string code) =>
{
    var project = projects.FirstOrDefault(p => p.Id == id);
    if (project == null)
        return Error(404, "Error_InvalidProjectIdAccess");
    if (!project.IsPublic && !project.Opens(code))
        return Error(403, "Error_InvalidProjectIdAccess");
    return Results.Json(project);
});

app.MapPost("/api/Public/GetProjects", (IdTokenList body) =>
    Results.Json(new { list = projects.Where(p => p.IsPublic || (body?.List ?? []).Any(t => t.Id == p.Id && t.Token == p.AccessToken)) }));

app.MapGet("/api/AssetBundle/Project/{name}/{token?}", (HttpRequest req, string name, string token) =>
{
    string file = BundlePath(name);
    if (file == null)
        return Error(404, "Http_404");
    var project = projects.FirstOrDefault(p => name.StartsWith($"{p.Id:D6}-"));
    if (project != null && !project.IsPublic && token != project.AccessToken)
        return Error(403, "Error_InvalidProjectIdAccess");
    return Results.Json(new { location = $"{req.Scheme}://{req.Host}/bundles/{Uri.EscapeDataString(name)}" });
});

app.MapGet("/bundles/{name}", (string name) =>
    BundlePath(name) is string file ? Results.File(file, "application/octet-stream") : Error(404, "Http_404"));

app.MapPost("/api/App/PostFeedback", (HttpRequest req) => Store(req, "PostFeedback"));
app.MapPost("/api/App/PostFeedbackWithFiles", (HttpRequest req) => Store(req, "PostFeedbackWithFiles"));
app.MapPost("/api/App/UploadLogFiles", (HttpRequest req) => Store(req, "UploadLogFiles"));

app.MapGet("/api/Test/CauseNewAppVersionRequiredError", () => Error(426, "Error_NewAppVersionRequired"));

app.MapGet("/web/AppUpdate/{platform}", (string platform) =>
{
    string store = platform switch { "1" => "Google Play", "2" => "App Store", _ => null };
    string text = store == null ? "Für diese Plattform gibt es keine App." : $"Die neue Version der App gibt es im {store}.";
    return Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>App-Update</title></head><body><h1>App-Update</h1><p>{text}</p></body></html>", "text/html; charset=utf-8");
});

app.MapGet("/webassets/{folder}/{file}", (string folder, string file) =>
{
    string path = SafePath("webassets", folder, file);
    if (path == null)
        return Error(404, "Http_404");
    return Results.File(path, contentTypes.TryGetContentType(path, out var type) ? type : "application/octet-stream");
});

app.MapFallback("{*path}", () => Error(404, "Http_404"));

app.Lifetime.ApplicationStarted.Register(() =>
{
    Console.WriteLine($"listening: {string.Join(" ", app.Urls)}");
    Console.WriteLine($"data: {dataDir}");
    Console.WriteLine($"received: {receivedDir}");
});
app.Run();

T Read<T>(string name) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(dataDir, name)), JsonSerializerOptions.Web);

IResult Error(int status, string error) => Results.Json(new { error }, statusCode: status);

string SafePath(params string[] parts)
{
    if (parts.Any(p => p.Length == 0 || p != Path.GetFileName(p) || p == ".."))
        return null;
    string path = Path.Combine([dataDir, .. parts]);
    return File.Exists(path) ? path : null;
}

string BundlePath(string name) => SafePath("bundles", name);

async Task<IResult> Store(HttpRequest req, string action)
{
    string dir = Path.Combine(receivedDir, $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Interlocked.Increment(ref receivedCount):D3}-{action}");
    Directory.CreateDirectory(dir);
    var text = new StringBuilder($"App-Version: {req.Headers["App-Version"]}\n");
    if (req.HasFormContentType)
    {
        var form = await req.ReadFormAsync();
        foreach (var field in form)
            text.Append($"{field.Key}={field.Value}\n");
        foreach (var file in form.Files)
        {
            string fileName = Path.GetFileName(string.IsNullOrEmpty(file.FileName) ? file.Name : file.FileName);
            using var stream = File.Create(Path.Combine(dir, $"{file.Name}-{fileName}"));
            await file.CopyToAsync(stream);
            text.Append($"file {file.Name}: {fileName} ({file.Length} bytes)\n");
        }
    }
    await File.WriteAllTextAsync(Path.Combine(dir, "fields.txt"), text.ToString());
    return Results.Ok();
}

record User(string AuthName, string Password, string UserName, string Roles, int[] Companies);

record Project(int Id, int CompanyId, string ProjectName, string CompanyName, int BundleVersion,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWriting)] string AccessCode, string AccessToken, bool IsPublic)
{
    public bool Opens(string code) => !string.IsNullOrEmpty(code) && (string.Equals(code, AccessCode, StringComparison.OrdinalIgnoreCase) || code == AccessToken);
}

record IdToken(int Id, string Token);

record IdTokenList(IdToken[] List);
