/*
 * Read-only template configuration covering id, enabled flag, target frameworks, target role,
 * location in project, file name and custom metadata, reported as PluginConfigType.Template.
 */
using System.Collections.Generic;
using System.Linq;
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Configuration;

public class TemplateConfig : ITemplateConfig
{
    public TemplateConfig(string id, bool enabled, string targetFrameworks, string targetRole, string locationInProject, string fileName, IEnumerable<IConfigValue> customMetadata)
    {
        Id = id;
        Enabled = enabled;
        TargetRole = targetRole;
        // Null, empty or whitespace text gives an empty list. Otherwise the text is split on
        // semicolons and each part trimmed, so "net6.0; net8.0" gives net6.0 and net8.0, while
        // "net6.0;" keeps a trailing empty entry.
        TargetFrameworks = string.IsNullOrWhiteSpace(targetFrameworks)
            ? new List<string>()
            : targetFrameworks.Split(";").Select(x => x.Trim()).ToList();
        LocationInProject = locationInProject;
        FileName = fileName;
        CustomMetadata = customMetadata;
    }

    public string Id { get; }
    public bool Enabled { get; }
    public IEnumerable<string> TargetFrameworks { get; }
    public string TargetRole { get; }
    public string LocationInProject { get; }
    public string FileName { get; }
    public PluginConfigType Type => PluginConfigType.Template;
    public IEnumerable<IConfigValue> CustomMetadata { get; }

    public IDictionary<string, string> GetSettings()
    {
        // The three fixed keys come first and may hold null; TargetFrameworks is left out. A
        // metadata entry reusing a fixed key, or any repeated key, makes Add throw.
        var settings = new Dictionary<string, string>();
        settings.Add("TargetRole", TargetRole);
        settings.Add("LocationInProject", LocationInProject);
        settings.Add("FileName", FileName);
        foreach (var customMetadata in CustomMetadata)
        {
            settings.Add(customMetadata.Key, customMetadata.Value);
        }

        return settings;
    }
}
