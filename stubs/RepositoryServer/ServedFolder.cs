// Stand-in for the remote module and application-template server: reads what it serves straight
// from the .imod and .iat files at the top level of one folder, again on every request.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using NuGet.Versioning;

namespace RepositoryServer;

/// <summary>
/// The folder of served files. Files that can't be read as a module or a template are left out.
/// </summary>
public class ServedFolder
{
    private readonly string _path;

    public ServedFolder(string path)
    {
        _path = path;
    }

    public string FolderPath => _path;

    public List<ServedModule> Modules() => Read("*.imod", ServedModule.Read);

    public List<ServedTemplate> Templates() => Read("*.iat", ServedTemplate.Read);

    /// <summary>
    /// Versions are compared as NuGet versions, so "1.0" finds "1.0.0".
    /// </summary>
    public ServedModule FindModule(string id, string version) =>
        NuGetVersion.TryParse(version, out var wanted)
            ? Modules().FirstOrDefault(x => IdIs(x.Id, id) && x.Version == wanted)
            : null;

    /// <summary>
    /// A blank version or "latest" gives the highest version, as the folder repository does.
    /// </summary>
    public ServedTemplate FindTemplate(string id, string version)
    {
        var templates = Templates().Where(x => IdIs(x.Id, id)).OrderByDescending(x => x.Version);
        if (string.IsNullOrWhiteSpace(version) || version.Equals("latest", StringComparison.OrdinalIgnoreCase))
        {
            return templates.FirstOrDefault();
        }

        return NuGetVersion.TryParse(version, out var wanted) ? templates.FirstOrDefault(x => x.Version == wanted) : null;
    }

    public static bool IdIs(string id, string wanted) => string.Equals(id, wanted, StringComparison.OrdinalIgnoreCase);

    private List<T> Read<T>(string pattern, Func<string, Stream, T> read) where T : class =>
        Directory.EnumerateFiles(_path, pattern, SearchOption.TopDirectoryOnly)
            .Select(file =>
            {
                using var stream = File.OpenRead(file);
                return read(file, stream);
            })
            .Where(x => x != null)
            .ToList();

    /// <summary>
    /// The value of an attribute or child element, matched by local name with case ignored (the
    /// .iatspec schema is read this loosely); the first name found wins.
    /// </summary>
    public static string Field(XElement element, params string[] names) =>
        names.Select(name => element?.Attributes().FirstOrDefault(x => NameIs(x.Name, name))?.Value
                             ?? Child(element, name)?.Value)
            .FirstOrDefault(x => x != null);

    public static XElement Child(XElement element, params string[] names) =>
        names.Select(name => element?.Elements().FirstOrDefault(x => NameIs(x.Name, name))).FirstOrDefault(x => x != null);

    public static bool? Bool(XElement element, string name) =>
        Field(element, name) is { } value ? value.Trim() == "1" || bool.TryParse(value.Trim(), out var result) && result : null;

    private static bool NameIs(XName xName, string name) => string.Equals(xName.LocalName, name, StringComparison.OrdinalIgnoreCase);
}

/// <summary>
/// One .imod: a zip holding exactly one <c>*.imodspec</c> (root &lt;package&gt;).
/// </summary>
public class ServedModule
{
    /// <summary>
    /// The specs carry no licence tier; this is the one the folder repository gives local modules.
    /// </summary>
    private const string MinimumLicenseRequiredDefault = "Professional";

    public string FilePath { get; private init; }
    public XElement Spec { get; private init; }
    public NuGetVersion Version { get; private init; }

    public string Id => Value("id");
    public string VersionText => Value("version");
    public string SupportedClientVersions => Value("supportedClientVersions");
    public string Summary => Value("summary");
    public string Description => Value("description");
    public string Authors => Value("authors");
    public string IconUrl => Value("iconUrl");
    public string ProjectUrl => Value("projectUrl");
    public string Tags => Value("tags");
    public string ReleaseNotes => Value("releaseNotes");
    public string MinimumLicenseRequired => Value("minimumLicenseRequired") ?? MinimumLicenseRequiredDefault;

    public IEnumerable<object> Dependencies =>
        Spec.Element("dependencies")?.Elements("dependency")
            .Select(x => new { moduleIdentifier = (string)x.Attribute("id"), versionSpec = (string)x.Attribute("version") })
        ?? Enumerable.Empty<object>();

    private string Value(string name) => Spec.Element(name)?.Value;

    public static ServedModule Read(string filePath, Stream stream)
    {
        try
        {
            using var zip = new ZipArchive(stream, ZipArchiveMode.Read, true);
            var specs = zip.Entries.Where(x => x.Name.EndsWith(".imodspec")).ToArray();
            if (specs.Length != 1)
            {
                return null;
            }

            using var specStream = specs[0].Open();
            var spec = XDocument.Load(specStream).Root;
            return spec?.Name.LocalName == "package" &&
                   !string.IsNullOrWhiteSpace(spec.Element("id")?.Value) &&
                   NuGetVersion.TryParse(spec.Element("version")?.Value, out var version)
                ? new ServedModule { FilePath = filePath, Spec = spec, Version = version }
                : null;
        }
        catch (Exception e) when (e is InvalidDataException or System.Xml.XmlException)
        {
            return null;
        }
    }

    /// <summary>
    /// Topics of the <c>content/*documentation.json</c> files at the top of the content folder, the
    /// files the agent reads from an installed module. A file that isn't valid JSON is skipped.
    /// </summary>
    public IEnumerable<Topic> Topics()
    {
        using var zip = ZipFile.OpenRead(FilePath);
        var topics = new List<Topic>();
        foreach (var entry in zip.Entries)
        {
            var name = entry.FullName.Replace('\\', '/');
            if (!name.StartsWith("content/") || name.Count(x => x == '/') != 1 ||
                !name.EndsWith("documentation.json", StringComparison.InvariantCultureIgnoreCase))
            {
                continue;
            }

            try
            {
                using var stream = entry.Open();
                var file = JsonSerializer.Deserialize<DocumentationFile>(stream, new JsonSerializerOptions(JsonSerializerDefaults.Web));
                topics.AddRange((file?.Topics ?? []).Where(x => x != null).Select((topic, index) => topic with
                {
                    Id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes($"{Id}/{name}/{index}"))),
                    ModuleId = Id,
                    ContextIds = topic.ContextIds ?? [],
                    Tags = topic.Tags ?? []
                }));
            }
            catch (JsonException)
            {
            }
        }

        return topics;
    }

    private class DocumentationFile
    {
        public Topic[] Topics { get; set; }
    }
}

/// <summary>
/// A documentation topic as the server answers it (TopicsSearchResultDto).
/// </summary>
public record Topic(Guid Id, string ModuleId, string Title, string Description, string Href, string IconUrl, List<string> ContextIds, List<string> Tags);

/// <summary>
/// One .iat: a zip holding <c>metadata.xml</c>, the template's .iatspec.
/// </summary>
public class ServedTemplate
{
    public string FilePath { get; private init; }
    public XElement Spec { get; private init; }
    public NuGetVersion Version { get; private init; }

    public string Id => ServedFolder.Field(Spec, "id");
    public string VersionText => ServedFolder.Field(Spec, "version");
    public string SupportedClientVersions => ServedFolder.Field(Spec, "supportedClientVersions");
    public string DisplayName => ServedFolder.Field(Spec, "displayName");
    public string ShortDescription => ServedFolder.Field(Spec, "shortDescription");
    public string LongDescription => ServedFolder.Field(Spec, "longDescription");
    public int Priority => int.TryParse(ServedFolder.Field(Spec, "priority"), out var priority) ? priority : 0;
    public bool? IncludeSourceCode => ServedFolder.Bool(Spec, "includeSourceCode");
    public bool? AllowRenameApplication => ServedFolder.Bool(Spec, "allowRenameApplication");
    public string CoverImageUrl => Image(ServedFolder.Child(Spec, "coverImageUrl", "coverImage"));

    public List<string> AdditionalImageUrls =>
        ServedFolder.Child(Spec, "additionalImages")?.Elements().Select(Image).ToList() ?? [];

    /// <summary>
    /// The numbers of the server's TemplateType (1 application template, 2 module building, 3 sample
    /// solution), read from the XML names or the enum names; a spec that names none is an application
    /// template, as the client's ApplicationTemplatePersistable reads it; 0 for a name it doesn't know.
    /// </summary>
    public int Type =>
        ServedFolder.Field(Spec, "templateType", "type")?.Replace("-", "").Trim().ToLowerInvariant() switch
        {
            null or "applicationtemplate" or "1" => 1,
            "modulebuilding" or "2" => 2,
            "samplesolution" or "3" => 3,
            _ => 0
        };

    /// <summary>
    /// The icon as the client's Icon.FromIconUrl reads it back: a scheme for the kinds it knows,
    /// otherwise the source itself.
    /// </summary>
    public string IconUrl
    {
        get
        {
            var icon = ServedFolder.Child(Spec, "icon");
            var source = ServedFolder.Field(icon, "source") ?? "";
            return ServedFolder.Field(icon, "type")?.Trim().ToLowerInvariant() switch
            {
                "fontawesome" => "font-awesome://" + source,
                "characterbox" => "character-box://" + source,
                "clientembedded" => "client-embedded://" + source,
                _ => source
            };
        }
    }

    /// <summary>
    /// Without a &lt;defaults&gt; element the older defaultName and relativeOutputLocation are used,
    /// as the folder repository does.
    /// </summary>
    public object Defaults
    {
        get
        {
            var defaults = ServedFolder.Child(Spec, "defaults");
            if (defaults == null)
            {
                return new
                {
                    name = ServedFolder.Field(Spec, "defaultName") ?? "NewApplication",
                    relativeOutputLocation = FixRelativeOutput(ServedFolder.Field(Spec, "relativeOutputLocation")),
                    placeInSameDirectory = false,
                    separateMimedorFiles = true,
                    setGitIgnoreEntries = true,
                    createFolderForSolution = true
                };
            }

            return new
            {
                name = ServedFolder.Field(defaults, "name"),
                relativeOutputLocation = ServedFolder.Field(defaults, "relativeOutputLocation"),
                placeInSameDirectory = ServedFolder.Bool(defaults, "placeInSameDirectory") ?? false,
                separateMimedorFiles = ServedFolder.Bool(defaults, "separateMimedorFiles") ?? false,
                setGitIgnoreEntries = ServedFolder.Bool(defaults, "setGitIgnoreEntries") ?? false,
                createFolderForSolution = ServedFolder.Bool(defaults, "createFolderForSolution") ?? false
            };
        }
    }

    public static ServedTemplate Read(string filePath, Stream stream)
    {
        try
        {
            using var zip = new ZipArchive(stream, ZipArchiveMode.Read, true);
            var entry = zip.GetEntry("metadata.xml");
            if (entry == null)
            {
                return null;
            }

            using var specStream = entry.Open();
            var spec = XDocument.Load(specStream).Root;
            return !string.IsNullOrWhiteSpace(ServedFolder.Field(spec, "id")) &&
                   NuGetVersion.TryParse(ServedFolder.Field(spec, "version"), out var version)
                ? new ServedTemplate { FilePath = filePath, Spec = spec, Version = version }
                : null;
        }
        catch (Exception e) when (e is InvalidDataException or System.Xml.XmlException)
        {
            return null;
        }
    }

    /// <summary>
    /// An image's src attribute or text; an empty element (a spec written without an image) is none.
    /// </summary>
    private static string Image(XElement image) =>
        image == null ? null : ServedFolder.Field(image, "src") ?? (image.Value.Length > 0 ? image.Value : null);

    /// <summary>
    /// "../../src" (old default location) becomes "${application.name}/src"; blank or "../.." give
    /// "${application.name}".
    /// </summary>
    private static string FixRelativeOutput(string outputLocation)
    {
        if (string.IsNullOrWhiteSpace(outputLocation))
        {
            return "${application.name}";
        }

        outputLocation = outputLocation.Replace("\\", "/");
        if (outputLocation == "../..")
        {
            return "${application.name}";
        }

        return outputLocation.StartsWith("../../") ? "${application.name}" + outputLocation["../..".Length..] : outputLocation;
    }
}
