// Stand-in for the remote server (module and application-template repository, documentation topics,
// analytics, access check), which can't be had here. It serves the .imod and .iat files of one folder
// on 127.0.0.1 and answers the endpoints the agent's HTTP clients call (008 HttpClients, 014 v2
// contracts), computed from those files. Its access check always refuses, as a licence server would.
// Start: dotnet run --project stubs/RepositoryServer -- --urls http://127.0.0.1:5199 --folder <dir>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using NuGet.Versioning;
using RepositoryServer;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var folder = builder.Configuration["folder"];
if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
{
    Console.Error.WriteLine("Usage: RepositoryServer --folder <folder of .imod and .iat files> [--urls http://127.0.0.1:5199]");
    return 1;
}

if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5199");
}

var served = new ServedFolder(Path.GetFullPath(folder));
var app = builder.Build();

// Every answer names the API version, errors included: the client takes a server without an
// X-Api-Version of 2.0 or more for an outdated one. The log shows the bearer token and organisation
// each call brings.
app.Use((context, next) =>
{
    context.Response.Headers["X-Api-Version"] = "2.0";
    app.Logger.LogInformation("{Method} {Path}{Query} Authorization: {Authorization} X-Organization-Id: {Organization}",
        context.Request.Method, context.Request.Path, context.Request.QueryString,
        context.Request.Headers.Authorization.ToString(), context.Request.Headers["X-Organization-Id"].ToString());
    return next();
});

app.MapGet("/api/health/online", () => Results.Ok());

// Modules: the highest version of each id that passes the filters, then the search terms (each must
// be in the id, summary or tags), ordered by id.
app.MapPost("/api/v2/modules/search", (SearchQuery query) =>
{
    var filter = query?.FilterCriteria ?? new SearchFilter();
    var terms = Terms(filter.SearchString);
    return Paged(query, served.Modules()
        .Where(x => (filter.IncludePrerelease || !x.Version.IsPrerelease) &&
                    (filter.IncludeIncompatible || IsCompatible(x.SupportedClientVersions, filter.ClientVersion)))
        .GroupBy(x => x.Id.ToLowerInvariant())
        .Select(x => x.OrderByDescending(y => y.Version).First())
        .Where(x => terms.All(term => Has(x.Id, term) || Has(x.Summary, term) || Has(x.Tags, term)))
        .OrderBy(x => x.Id, StringComparer.OrdinalIgnoreCase)
        .Select(x => new
        {
            id = x.Id, summary = x.Summary, authors = x.Authors, iconUrl = x.IconUrl, version = x.VersionText,
            supportedClientVersions = x.SupportedClientVersions, minimumLicenseRequired = x.MinimumLicenseRequired
        }));
});

// An id the folder doesn't hold at all is a 404 (the client gives null); otherwise the filtered
// versions, highest first.
app.MapGet("/api/v2/modules/{id}/versions", (string id, bool? includePreRelease, bool? includeIncompatible, string clientVersion) =>
{
    var modules = served.Modules().Where(x => ServedFolder.IdIs(x.Id, id)).ToList();
    if (modules.Count == 0)
    {
        return NotFound($"Module {id} not found.");
    }

    return Results.Ok(modules
        .Where(x => (includePreRelease == true || !x.Version.IsPrerelease) &&
                    (includeIncompatible == true || IsCompatible(x.SupportedClientVersions, clientVersion)))
        .OrderByDescending(x => x.Version)
        .Select(x => new
        {
            version = x.VersionText, supportedClientVersions = x.SupportedClientVersions,
            minimumLicenseRequired = x.MinimumLicenseRequired
        }));
});

app.MapGet("/api/v2/modules/{id}/{version}/details", (string id, string version) =>
{
    var x = served.FindModule(id, version);
    return x == null
        ? NotFound($"Module {id} {version} not found.")
        : Results.Ok(new
        {
            identifier = x.Id, version = x.VersionText, description = x.Description, iconUrl = x.IconUrl,
            publishedDate = File.GetLastWriteTimeUtc(x.FilePath), authors = x.Authors, projectUrl = x.ProjectUrl,
            tags = x.Tags, supportedClientVersions = x.SupportedClientVersions, dependencies = x.Dependencies.ToList(),
            releaseNotes = x.ReleaseNotes, minimumLicenseRequired = x.MinimumLicenseRequired
        });
});

// The client lower-cases the whole artifact path; the legacy address is its fallback.
app.MapGet("/artifacts/modules/{id}/{version}/{fileName}", (string id, string version, string fileName) =>
    fileName.Equals($"{id}.{version}.imod", StringComparison.OrdinalIgnoreCase)
        ? Download(served.FindModule(id, version)?.FilePath)
        : Download(null));
app.MapGet("/api/modulemanager/DownloadModuleAsBinary", (string moduleId, string version) =>
    Download(served.FindModule(moduleId, version)?.FilePath));

app.MapPut("/api/v2/modules", (HttpRequest request, bool? force) => Upload(request, force == true, "imod"));

// Application templates: the highest version of each id that passes the filters and the type, then
// the search terms (any of them in the id, as the folder repository does), by priority and name.
app.MapPost("/api/v2/application-templates/search", (SearchQuery query) =>
{
    var filter = query?.FilterCriteria ?? new SearchFilter();
    var terms = Terms(filter.SearchString);
    return Paged(query, served.Templates()
        .Where(x => (filter.IncludePrerelease || !x.Version.IsPrerelease) &&
                    (filter.IncludeIncompatible || IsCompatible(x.SupportedClientVersions, filter.ClientVersion)) &&
                    (filter.Type == null || x.Type == filter.Type))
        .GroupBy(x => x.Id.ToLowerInvariant())
        .Select(x => x.OrderByDescending(y => y.Version).First())
        .Where(x => terms.Length == 0 || terms.Any(term => Has(x.Id, term)))
        .OrderBy(x => x.Priority)
        .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
        .Select(x => new
        {
            identifier = x.Id, version = x.VersionText, type = x.Type, displayName = x.DisplayName,
            coverImageUrl = x.CoverImageUrl, shortDescription = x.ShortDescription, iconUrl = x.IconUrl,
            priority = x.Priority, defaults = x.Defaults
        }));
});

app.MapGet("/api/v2/application-templates/{id}/{version}/details", async (string id, string version) =>
{
    var x = served.FindTemplate(id, version);
    return x == null
        ? NotFound($"Application template {id} {version} not found.")
        : Results.Ok(new
        {
            type = x.Type, identifier = x.Id, version = x.VersionText, iconUrl = x.IconUrl, displayName = x.DisplayName,
            coverImageUrl = x.CoverImageUrl ?? x.IconUrl, additionalImageUrls = x.AdditionalImageUrls,
            longDescription = x.LongDescription ?? x.ShortDescription, fullIatFile = await File.ReadAllBytesAsync(x.FilePath),
            includesSourceCode = x.IncludeSourceCode, allowRenameApplication = x.AllowRenameApplication
        });
});

app.MapGet("/artifacts/application-templates/{id}/{version}/{fileName}", (string id, string version, string fileName) =>
    fileName.Equals($"{id}.{version}.iat", StringComparison.OrdinalIgnoreCase)
        ? Download(served.FindTemplate(id, version)?.FilePath)
        : Download(null));

app.MapPut("/api/v2/application-templates", (HttpRequest request, bool? force) => Upload(request, force == true, "iat"));

// Documentation topics of the highest version of each module; each search term must be in the
// title, description or a tag.
app.MapPost("/api/v2/topics/search", (SearchQuery query) =>
{
    var terms = Terms(query?.FilterCriteria?.SearchString);
    return Paged(query, served.Modules()
        .GroupBy(x => x.Id.ToLowerInvariant())
        .Select(x => x.OrderByDescending(y => y.Version).First())
        .OrderBy(x => x.Id, StringComparer.OrdinalIgnoreCase)
        .SelectMany(x => x.Topics())
        .Where(x => terms.All(term => Has(x.Title, term) || Has(x.Description, term) || x.Tags?.Any(tag => Has(tag, term)) == true)));
});

// Analytics are taken and logged; the access check always refuses.
app.MapPost("/api/analytics/create-application", (JsonElement body) => Accepted("create-application", body));
app.MapPost("/api/analytics/pushsfexecutionstats", (JsonElement body) => Accepted("pushsfexecutionstats", body));
app.MapPost("/api/analytics/open-application", (JsonElement body) =>
{
    app.Logger.LogInformation("open-application {Body}: refused", body.GetRawText());
    return Results.Ok(new { hasAccess = false, locLimit = (int?)null });
});

app.Run();
return 0;

IResult Accepted(string name, JsonElement body)
{
    app.Logger.LogInformation("{Name} {Body}", name, body.GetRawText());
    return Results.Ok();
}

IResult Download(string filePath) =>
    filePath == null ? NotFound("File not found.") : Results.File(filePath, "application/octet-stream", Path.GetFileName(filePath));

// Stores an uploaded package as <id>.<version>.<extension>, named from the spec inside it; an existing
// file is only replaced with force.
async Task<IResult> Upload(HttpRequest request, bool force, string extension)
{
    using var body = new MemoryStream();
    await request.Body.CopyToAsync(body);
    body.Position = 0;
    var (id, version) = extension == "imod"
        ? ServedModule.Read(null, body) is { } module ? (module.Id, module.VersionText) : default
        : ServedTemplate.Read(null, body) is { } template ? (template.Id, template.VersionText) : default;
    var fileName = $"{id}.{version}.{extension}";
    if (id == null || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
    {
        return Results.BadRequest(new { message = $"Not a readable .{extension} file." });
    }

    var filePath = Path.Combine(served.FolderPath, fileName);
    if (File.Exists(filePath) && !force)
    {
        return Results.Conflict(new { message = $"{fileName} already exists." });
    }

    await File.WriteAllBytesAsync(filePath, body.ToArray());
    return Results.Ok();
}

static IResult NotFound(string message) => Results.NotFound(new { message });

// Page numbers start at 1, as the agent's folder repositories count them.
static IResult Paged<T>(SearchQuery query, IEnumerable<T> items)
{
    var paging = query?.PagingCriteria;
    if (paging == null || paging.PageNumber < 1 || paging.PageSize < 1)
    {
        return Results.BadRequest(new { message = "PagingCriteria needs a PageNumber and a PageSize of 1 or more." });
    }

    var all = items.ToList();
    return Results.Ok(new
    {
        totalCount = all.Count,
        pageCount = (all.Count + paging.PageSize - 1) / paging.PageSize,
        pageSize = paging.PageSize,
        page = paging.PageNumber,
        data = all.Skip((paging.PageNumber - 1) * paging.PageSize).Take(paging.PageSize).ToList()
    });
}

static string[] Terms(string searchString) =>
    (searchString ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

static bool Has(string text, string term) => text?.Contains(term, StringComparison.OrdinalIgnoreCase) == true;

// A missing range or an unknown client version counts as compatible, as in the agent's ClientVersion.
static bool IsCompatible(string supportedClientVersions, string clientVersion) =>
    string.IsNullOrWhiteSpace(supportedClientVersions) ||
    !NuGetVersion.TryParse(clientVersion, out var version) ||
    VersionRange.TryParse(supportedClientVersions, out var range) && range.Satisfies(version);
