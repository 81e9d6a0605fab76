using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

/// <summary>
/// Reads and writes the includeAssets value of installed modules and module dependencies: "all",
/// "none", or a semicolon-separated list of application-settings, designer-metadata, designers,
/// factory-extensions and template-outputs. Names are matched ignoring case, and an empty value
/// includes everything.
/// </summary>
public static class IncludeAssetsHelper
{
    private const string All = "all";
    private const string None = "none";
    private const string ApplicationSettings = "application-settings";
    private const string DesignerMetadata = "designer-metadata";
    private const string Designers = "designers";
    private const string FactoryExtensions = "factory-extensions";
    private const string TemplateOutputs = "template-outputs";

    public static string GetIncludeAssetsString(
        bool installApplicationSettings,
        bool installDesignerMetadata,
        bool installDesigners,
        bool enableFactoryExtensions,
        bool installTemplateOutputs)
    {
        var assets = new List<string>();
        if (installApplicationSettings) assets.Add(ApplicationSettings);
        if (installDesignerMetadata) assets.Add(DesignerMetadata);
        if (installDesigners) assets.Add(Designers);
        if (enableFactoryExtensions) assets.Add(FactoryExtensions);
        if (installTemplateOutputs) assets.Add(TemplateOutputs);

        return assets.Count switch
        {
            0 => None,
            5 => All,
            _ => string.Join(";", assets)
        };
    }

    public static bool IncludesNone(string includeAssets) =>
        string.Equals(includeAssets?.Trim(), None, StringComparison.OrdinalIgnoreCase);

    public static bool IncludesApplicationSettings(string includeAssets) => Includes(includeAssets, ApplicationSettings);

    public static bool IncludesDesignerMetadata(string includeAssets) => Includes(includeAssets, DesignerMetadata);

    public static bool IncludesDesigners(string includeAssets) => Includes(includeAssets, Designers);

    public static bool IncludesFactoryExtensions(string includeAssets) => Includes(includeAssets, FactoryExtensions);

    public static bool IncludesTemplateOutputs(string includeAssets) => Includes(includeAssets, TemplateOutputs);

    /// <summary>
    /// Replaces a legacy metadataOnly value with the matching includeAssets value when
    /// includeAssets is empty: "true" includes nothing, anything else includes everything. The
    /// legacy value is then dropped. An includeAssets value already set is kept as it is.
    /// </summary>
    public static (string IncludeAssets, string MetadataOnly) OnAfterDeserialization(string includeAssets, string metadataOnly)
    {
        if (!string.IsNullOrWhiteSpace(includeAssets) || metadataOnly == null)
        {
            return (includeAssets, metadataOnly);
        }

        return (bool.TryParse(metadataOnly, out var isMetadataOnly) && isMetadataOnly ? None : All, null);
    }

    private static bool Includes(string includeAssets, string asset)
    {
        if (string.IsNullOrWhiteSpace(includeAssets))
        {
            return true;
        }

        var assets = includeAssets.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return assets.Any(x => x.Equals(All, StringComparison.OrdinalIgnoreCase) ||
                               x.Equals(asset, StringComparison.OrdinalIgnoreCase));
    }
}
