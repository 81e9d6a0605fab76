/*
 * Records one installed module as XML attributes: its id, version, supported client versions and
 * an include-assets string from which five boolean install flags are read back through
 * IncludeAssetsHelper. The constructor packs those flags into that string, and
 * OnAfterDeserialization lets the helper reconcile the string with the legacy metadataOnly
 * attribute. Equality and hashing use only ModuleId and Version, so two entries with the same id
 * and version but different assets compare equal and hash alike.
 */
using System;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    public class InstalledModule : IEquatable<InstalledModule>, Mimedor.Persistence.IInstalledModule
    {
        public InstalledModule()
        {

        }

        public InstalledModule(string moduleId, string version, bool enableFactoryExtensions, bool installDesigners, bool installTemplateOutputs, bool installDesignerMetadata, bool installApplicationSettings, string supportedClientVersions)
        {
            ModuleId = moduleId;
            Version = version;
            IncludeAssets = IncludeAssetsHelper.GetIncludeAssetsString(
                installApplicationSettings: installApplicationSettings , 
                installDesignerMetadata: installDesignerMetadata,
                installDesigners: installDesigners, 
                enableFactoryExtensions: enableFactoryExtensions, 
                installTemplateOutputs: installTemplateOutputs);
            SupportedClientVersions = supportedClientVersions;
        }

        [XmlAttribute("moduleId")]
        public string ModuleId { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlAttribute("metadataOnly")]
        public string MetadataOnlyObsolete { get; set; }
        /// <summary>
        /// The legacy metadataOnly attribute is written only when its text parses as true; false,
        /// empty or unparsable text is left out of the XML.
        /// </summary>
        public bool ShouldSerializeMetadataOnlyObsolete() => bool.TryParse(MetadataOnlyObsolete, out var result) && result;

        [Obsolete]
        [XmlIgnore]
        public bool MetadataOnly {
            // A parsable legacy value wins; otherwise the module counts as metadata-only when
            // IncludeAssetsHelper.IncludesNone reports that the include-assets string selects
            // nothing.
            get => bool.TryParse(MetadataOnlyObsolete, out var result) ? result : IncludeAssetsHelper.IncludesNone(IncludeAssets);
            // Stores lower-case text such as "true" or "false", which the getter and
            // ShouldSerializeMetadataOnlyObsolete parse back with bool.TryParse.
            set => MetadataOnlyObsolete = value.ToString().ToLowerInvariant();
        }

        [XmlAttribute("includeAssets")]
        public string IncludeAssets { get; set; }
        /// <summary>
        /// Null, empty or whitespace-only include-assets values are omitted from the XML.
        /// </summary>
        public bool ShouldSerializeIncludeAssets() => !string.IsNullOrWhiteSpace(IncludeAssets);
        [XmlIgnore] public bool InstallApplicationSettings => IncludeAssetsHelper.IncludesApplicationSettings(IncludeAssets);
        [XmlIgnore] public bool InstallDesignerMetadata => IncludeAssetsHelper.IncludesDesignerMetadata(IncludeAssets);
        [XmlIgnore] public bool InstallDesigners => IncludeAssetsHelper.IncludesDesigners(IncludeAssets);
        [XmlIgnore] public bool EnableFactoryExtensions => IncludeAssetsHelper.IncludesFactoryExtensions(IncludeAssets);
        [XmlIgnore] public bool InstallTemplateOutputs => IncludeAssetsHelper.IncludesTemplateOutputs(IncludeAssets);

        [XmlAttribute("supportedClientVersions")]
        public string SupportedClientVersions { get; set; }

        internal void OnAfterDeserialization()
        {
            // The helper receives both stored values and returns replacements for both, so they
            // are assigned as a pair rather than one from the other.
            var (updatedIncludeAssets, updatedMetadataOnlyObsolete) = IncludeAssetsHelper.OnAfterDeserialization(IncludeAssets, MetadataOnlyObsolete);
            IncludeAssets = updatedIncludeAssets;
            MetadataOnlyObsolete = updatedMetadataOnlyObsolete;
        }

        public override string ToString()
        {
            return $"{ModuleId} {Version}";
        }

        #region Equality members

        public bool Equals(InstalledModule other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // String comparison here is ordinal and case-sensitive, so versions "1.0.0" and "1.0"
            // are different modules for equality.
            return ModuleId == other.ModuleId && Version == other.Version;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, so an instance of a derived type never equals a
            // base instance through this overload.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((InstalledModule)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the two hashes with multiplier 397 and XOR; a null part contributes 0, and
                // unchecked lets the multiplication wrap on overflow instead of throwing.
                return ((ModuleId != null ? ModuleId.GetHashCode() : 0) * 397) ^ (Version != null ? Version.GetHashCode() : 0);
            }
        }
        #endregion
    }
}
