/*
 * Represents one module dependency as XML attributes: module id, version spec, an includeAssets
 * string, and the legacy requireReinstallation and metadataOnly attributes. The Install* and
 * EnableFactoryExtensions flags are not stored; each is computed from IncludeAssets on every read
 * through IncludeAssetsHelper. After loading, OnAfterDeserialization lets the helper rewrite
 * IncludeAssets and the legacy metadataOnly value together.
 */
using System;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

public class ModuleDependency
{
    /// <summary>
    /// Parameterless constructor required by XmlSerializer.
    /// </summary>
    public ModuleDependency()
    {
    }

#pragma warning disable CS0618 // Type or member is obsolete
    /// <summary>
    /// Encodes the five boolean choices into a single IncludeAssets string, so the derived flags
    /// read back from that string.
    /// </summary>
    public ModuleDependency(
        string id,
        string version,
        bool enableFactoryExtensions,
        bool installDesigners,
        bool installTemplateOutputs,
        bool installDesignerMetadata,
        bool installApplicationSettings
    )
    {
        ModuleId = id;
        VersionSpec = version;
        IncludeAssets = IncludeAssetsHelper.GetIncludeAssetsString(
            installApplicationSettings: installApplicationSettings,
            installDesignerMetadata: installDesignerMetadata,
            installDesigners: installDesigners,
            enableFactoryExtensions: enableFactoryExtensions,
            installTemplateOutputs: installTemplateOutputs);
    }
#pragma warning restore CS0618 // Type or member is obsolete

    /// <summary>
    /// The Module ID that should be resolved from the feed.
    /// </summary>
    [XmlAttribute("id")]
    public string ModuleId { get; set; }

    /// <summary>
    /// The spec of acceptable versions to install from the feed.
    /// </summary>
    [XmlAttribute("version")]
    public string VersionSpec { get; set; }

    [Obsolete("This has been replaced by 'IncludeAssets'")]
    [XmlAttribute("requireReinstallation")]
    public bool RequireReinstallation { get; set; }

    /// <summary>
    /// Kept as a raw string so an absent attribute (null) can be told apart from an explicit false.
    /// </summary>
    [XmlAttribute("metadataOnly")]
    public string MetadataOnlyObsolete { get; set; }

    /// <summary>
    /// Writes metadataOnly only when it parses to true; null, "false" or unparseable text is
    /// omitted.
    /// </summary>
    public bool ShouldSerializeMetadataOnlyObsolete() => bool.TryParse(MetadataOnlyObsolete, out var result) && result;

    [Obsolete("This has been replaced by 'IncludeAssets'")]
    [XmlIgnore]
    public bool MetadataOnly
    {
        get
        {
            // With no valid legacy value, metadata-only is inferred from IncludeAssets including
            // no assets.
            if (!bool.TryParse(MetadataOnlyObsolete, out var result))
            {
                return IncludeAssetsHelper.IncludesNone(IncludeAssets);
            }

            return result;
        }
        // Stores lowercase "true" or "false"; a stored "false" is then not serialized.
        set => MetadataOnlyObsolete = value.ToString().ToLowerInvariant();
    }

    [XmlAttribute("includeAssets")]
    public string IncludeAssets { get; set; }

    /// <summary>
    /// Omits the includeAssets attribute when it is null or whitespace.
    /// </summary>
    public bool ShouldSerializeIncludeAssets()
    {
        return !string.IsNullOrWhiteSpace(IncludeAssets);
    }

    [XmlIgnore]
    public bool InstallApplicationSettings => IncludeAssetsHelper.IncludesApplicationSettings(IncludeAssets);

    [XmlIgnore]
    public bool InstallDesignerMetadata => IncludeAssetsHelper.IncludesDesignerMetadata(IncludeAssets);

    [XmlIgnore]
    public bool InstallDesigners => IncludeAssetsHelper.IncludesDesigners(IncludeAssets);

    [XmlIgnore]
    public bool EnableFactoryExtensions => IncludeAssetsHelper.IncludesFactoryExtensions(IncludeAssets);

    [XmlIgnore]
    public bool InstallTemplateOutputs => IncludeAssetsHelper.IncludesTemplateOutputs(IncludeAssets);

    /// <summary>
    /// Called for each dependency from the owning module's OnAfterDeserialization; both fields are
    /// replaced from the helper's tuple result.
    /// </summary>
    internal void OnAfterDeserialization()
    {
#pragma warning disable CS0618 // Type or member is obsolete
        (IncludeAssets, MetadataOnlyObsolete) = IncludeAssetsHelper.OnAfterDeserialization(IncludeAssets, MetadataOnlyObsolete);
#pragma warning restore CS0618 // Type or member is obsolete
    }
}
