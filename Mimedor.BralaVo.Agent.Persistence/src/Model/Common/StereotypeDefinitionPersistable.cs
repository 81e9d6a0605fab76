/*
 * XML model of a stereotype definition: its display settings, the element types it can target, its
 * scripts and its property definitions. Loading from a directory passes a
 * StereotypeDefinitionMigration to the base loader, so unversioned files are upgraded first. Load
 * then fills in missing target type ids. The ShouldSerialize methods keep optional elements out of
 * the file when they are blank or do not apply. ReplaceTargetIds rewrites ids after a copy, using
 * a map from old ids to the copied items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Mimedor.Utils;

#nullable enable
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    [XmlRoot("stereotypeDefinition")]
    public class StereotypeDefinitionPersistable : PersistableBase<StereotypeDefinitionPersistable>, IIdentifiablePersistable
    {
        /// <summary>
        /// Stays null until applyMode is assigned, either in code or from the XML element. Until
        /// then the ApplyMode getter falls back to AutoAdd.
        /// </summary>
        private StereotypeApplyMode? _applyMode;
        public const string FileExtension = "xml";

        public static IList<StereotypeDefinitionPersistable> LoadFromDirectory(string location, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return LoadFromDirectory(location, searchPattern, searchOption, new StereotypeDefinitionMigration());
        }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("comment")]
        public string? Comment { get; set; }

        /// <summary>
        /// A blank or whitespace-only comment is left out of the XML, so it reads back as null.
        /// </summary>
        public bool ShouldSerializeComment()
        {
            return !string.IsNullOrWhiteSpace(Comment);
        }

        [XmlElement("hint")]
        public string? Hint { get; set; }

        public bool ShouldSerializeHint()
        {
            return !string.IsNullOrWhiteSpace(Hint);
        }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("targetMode")]
        public StereotypeTargetMode TargetMode { get; set; }

        [XmlArray("targetTypes")]
        [XmlArrayItem("type")]
        public List<StereotypeDefinitionTargetTypePersistable> TargetTypes { get; set; }

        [XmlArray("targetReferenceTypes")]
        [XmlArrayItem("type")]
        public List<StereotypeDefinitionTargetTypePersistable> TargetReferenceTypes { get; set; }

        [XmlElement("targetFilterFunction")]
        public string? TargetFilterFunction { get; set; }

        /// <summary>
        /// The function is written only in TargetFilterFunction mode. In any other mode, a value
        /// that was set is dropped on save.
        /// </summary>
        public bool ShouldSerializeTargetFilterFunction()
        {
            return TargetFilterFunction != null && TargetMode == StereotypeTargetMode.TargetFilterFunction;
        }

        [XmlElement("isTrait")]
        public bool IsTrait { get; set; }

        public bool ShouldSerializeIsTrait()
        {
            return IsTrait;
        }

        [XmlElement("applyMode")]
        public StereotypeApplyMode ApplyMode
        {
            // Example: with no applyMode element and AutoAdd true, this returns
            // ApplyOnElementCreated; with AutoAdd false it returns ApplyManually. There is no
            // ShouldSerializeApplyMode, so the resolved value is always written, and a saved file
            // then carries applyMode explicitly.
            get => _applyMode ?? (AutoAdd ? StereotypeApplyMode.ApplyOnElementCreated : StereotypeApplyMode.ApplyManually);
            set => _applyMode = value;
        }

        /// <summary>
        /// Defaults to true, so a file without a displayAsText element reads back as true.
        /// </summary>
        [XmlElement("displayAsText")]
        public bool DisplayAsText { get; set; } = true;

        [XmlElement("icon")]
        public IconModelPersistable? Icon { get; set; }

        [XmlElement("displayIcon")]
        public bool? DisplayIcon { get; set; }

        /// <summary>
        /// The element is written only when a value is set, so a null value survives a save and
        /// load.
        /// </summary>
        public bool ShouldSerializeDisplayIcon() => DisplayIcon is not null;

        [XmlElement("displayIconFunction")]
        public string? DisplayIconFunction { get; set; }

        [XmlElement("displayFunction")]
        public string? DisplayTextFunction { get; set; }

        [XmlElement("displayAsAnnotation")]
        public bool DisplayAsAnnotation { get; set; }

        [XmlElement("autoAdd")]
        public bool AutoAdd { get; set; }

        [XmlElement("allowMultipleApplies")]
        public bool AllowMultipleApplies { get; set; }

        [XmlElement("parentFolderId")]
        public string? ParentFolderId { get; set; }

        [XmlElement("order")]
        public int? Order { get; set; }

        [XmlElement("packageId")]
        public string PackageId { get; set; }

        [XmlElement("packageName")]
        public string? PackageName { get; set; }

        [XmlElement("onAppliedScript")]
        public string? OnAppliedScript { get; set; }

        public bool ShouldSerializeOnAppliedScript()
        {
            return OnAppliedScript != null;
        }

        [XmlElement("onChangedScript")]
        public string? OnChangedScript { get; set; }

        public bool ShouldSerializeOnChangedScript()
        {
            return OnChangedScript != null;
        }

        [XmlElement("onRemovedScript")]
        public string? OnRemovedScript { get; set; }

        public bool ShouldSerializeOnRemovedScript()
        {
            return OnRemovedScript != null;
        }

        [XmlElement("validateFunction")]
        public string? ValidateFunction { get; set; }

        public bool ShouldSerializeValidateFunction()
        {
            return ValidateFunction != null;
        }

        [XmlArray("properties")]
        [XmlArrayItem("property")]
        public List<StereotypePropertyDefinitionPersistable> Properties { get; set; }

        /// <summary>
        /// A new definition carries the current schema version, so the migration skips it on a
        /// later load.
        /// </summary>
        [XmlAttribute("version")]
        public string Version { get; set; } = "3.1.0";

        /// <summary>
        /// The lists start empty, so a newly constructed definition never has a null target or
        /// property list.
        /// </summary>
        public StereotypeDefinitionPersistable()
        {
            TargetTypes = new List<StereotypeDefinitionTargetTypePersistable>();
            TargetReferenceTypes = new List<StereotypeDefinitionTargetTypePersistable>();
            Properties = new List<StereotypePropertyDefinitionPersistable>();
        }

        /// <summary>
        /// After the base load, any target type without an id attribute takes its Name as its id.
        /// For example, &lt;type&gt;Class&lt;/type&gt; gets Id "Class". Only TargetTypes entries
        /// are filled in this way.
        /// </summary>
        public override void Load()
        {
            base.Load();
            foreach (var target in TargetTypes)
            {
                {
                    if (target.Id == null)
                    {
                        target.Id = target.Name;
                    }
                }
            }
        }

        public override string ToString()
        {
            return $"StereotypeDefinition: {Name}";
        }

        /// <summary>
        /// Reports only the package that owns this definition.
        /// </summary>
        public IReadOnlyCollection<ReferencedPackageInfo> GetActualReferencedPackages()
        {
            return new HashSet<ReferencedPackageInfo>()
            {
                new ReferencedPackageInfo(PackageId, PackageName)
            };
        }

        /// <summary>
        /// copyMap maps an original id to its copied item. Each id found in the map is replaced by
        /// that item's Id, and ids not in the map are kept as they are.
        /// </summary>
        public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            if (ParentFolderId != null && copyMap.TryGetValue(ParentFolderId, out var tempIdentifiable))
            {
                ParentFolderId = tempIdentifiable.Id;
            }

            foreach (var property in Properties)
            {
                if (property.ItemTypeId != null && copyMap.TryGetValue(property.ItemTypeId, out tempIdentifiable))
                {
                    property.ItemTypeId = tempIdentifiable.Id;
                }

                if (property.LookupInternalTargetPropertyId != null && copyMap.TryGetValue(property.LookupInternalTargetPropertyId, out tempIdentifiable))
                {
                    property.LookupInternalTargetPropertyId = tempIdentifiable.Id;
                }

                // Lookup types are rewritten in place in the existing list, one entry at a time.
                if (property.LookupTypes != null)
                {
                    for (var i = 0; i < property.LookupTypes.Count; i++)
                    {
                        if (copyMap.TryGetValue(property.LookupTypes[i], out tempIdentifiable))
                        {
                            property.LookupTypes[i] = tempIdentifiable.Id;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// One target type entry, serialized as &lt;type id="..."&gt;Name&lt;/type&gt;.
    /// </summary>
    public class StereotypeDefinitionTargetTypePersistable
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlText]
        public string Name { get; set; }
    }
}
