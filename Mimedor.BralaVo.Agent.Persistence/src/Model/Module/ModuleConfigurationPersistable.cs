/*
 * Models a module specification stored as XML under a "package" root: identity and descriptive
 * fields, item lists, dependencies, and an index of installed entries. Instances come from Load,
 * which deserializes a file, or from two factory methods that build one in memory. After
 * deserialization, OnAfterDeserialization normalizes every dependency, including those nested
 * under interoperability entries. The lookup methods resolve index entry locations against the
 * base's DirectoryPath and load designers, designer settings or packages from disk. GetIncludes
 * walks each Metadata source path and turns recognised files into include objects by extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Common.Types;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    /// <summary>
    /// Files and Metadata have no initializer, so they stay null unless the file or a factory
    /// method sets them; the other lists start empty.
    /// </summary>
    [XmlRoot("package")]
    public class ModuleConfigurationPersistable : PersistableBase<ModuleConfigurationPersistable>, IInstalledModule
    {
        /// <summary>
        /// Extension without a leading dot.
        /// </summary>
        public const string FILE_EXTENSION = "imodspec";
        public const string IS_ENABLED = "IsEnabled";
        /// <summary>
        /// Subfolder for installed designer and designer settings files; the include and reference
        /// classes combine it with the file name to form install locations.
        /// </summary>
        public const string DESIGNER_FOLDER = "designer";
        public const string PACKAGES_FOLDER = "packages";

        // This property is not part of the file
        [XmlIgnore]
        public bool LocalPackageNotFound { get; set; }

        /// <summary>
        /// Gets a value indicating the unique identifier of the package.
        /// </summary>
        [XmlElement("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets a value indicating the current local version of the package.
        /// </summary>
        [XmlElement("version")]
        public string Version { get; set; }

        /// <summary>
        /// Both factory methods leave this null.
        /// </summary>
        [XmlElement("supportedClientVersions")]
        public string SupportedClientVersions { get; set; }

        [XmlElement("summary")]
        public string Summary { get; set; }

        /// <summary>
        /// Gets a value indicating a long description of the package. This is displayed in Mimedor Architect's Module Management.
        /// </summary>
        [XmlElement("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets a value indicating the name of the author of the package.
        /// </summary>
        [XmlElement("authors")]
        public string Authors { get; set; }

        /// <summary>
        /// Gets a value indicating the URL of a 48x48 pixels image (JPG, PNG, etc..). This will be displayed in Mimedor Architect.
        /// </summary>
        [XmlElement("iconUrl")]
        public string IconUrl { get; set; }

        /// <summary>
        /// Gets a value indicating the URL of the public-facing website for the package.
        /// </summary>
        [XmlElement("projectUrl")]
        public string ProjectUrl { get; set; }

        /// <summary>
        /// Gets a value indicating the tags of the package.
        /// </summary>
        [XmlElement("tags")]
        public string Tags { get; set; }

        [XmlElement("releaseNotes")]
        public string ReleaseNotes { get; set; }

        /// <summary>
        /// Uses the XmlSerializer ShouldSerialize convention, so the releaseNotes element is
        /// written only when it has non-whitespace text.
        /// </summary>
        public bool ShouldSerializeReleaseNotes() => !string.IsNullOrWhiteSpace(ReleaseNotes);

        [XmlArray("files")]
        [XmlArrayItem("file")]
        public List<PackageFile> Files { get; set; }

        /// <summary>
        /// Each entry's Src is a path relative to DirectoryPath; GetIncludes expands it into files
        /// with the entry's targets.
        /// </summary>
        [XmlArray("metadata")]
        [XmlArrayItem("install")]
        public List<PackageMetadata> Metadata { get; set; }

        [XmlArray("templates")]
        [XmlArrayItem("template")]
        public List<ModuleTemplate> Templates { get; set; } = new();

        [XmlArray("decorators")]
        [XmlArrayItem("decorator")]
        public List<PackageDecorator> Decorators { get; set; } = new();

        [XmlArray("factoryExtensions")]
        [XmlArrayItem("factoryExtension")]
        public List<PackageFactoryExtension> FactoryExtensions { get; set; } = new();

        [XmlArray("interoperability")]
        [XmlArrayItem("detect")]
        public List<PackageInteroperability> Interoperability { get; set; } = new();

        /// <summary>
        /// OnAfterDeserialization enumerates this list directly, so it needs to be non-null.
        /// </summary>
        [XmlArray("dependencies")]
        [XmlArrayItem("dependency")]
        public List<ModuleDependency> Dependencies { get; set; } = new();

        [XmlElement("migrations")]
        public ModuleMigrationsPersistable Migrations { get; set; }

        [XmlElement("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// Not read from or written to the file; callers set it at runtime.
        /// </summary>
        [XmlIgnore]
        public ModuleInstallationSettings InstallationSettings { get; set; }

        [XmlArray("moduleSettings")]
        [XmlArrayItem("group")]
        public List<SettingsGroupPersistable> SettingGroups { get; set; } = new();

        [XmlArray("moduleSettingsExtensions")]
        [XmlArrayItem("groupExtension")]
        public List<SettingsGroupExtensionPersistable> SettingGroupExtensions { get; set; } = new();

        /// <summary>
        /// Each entry has a Type, an Id, a Location relative to DirectoryPath and a set of Targets;
        /// the Get* lookup methods below filter on these.
        /// </summary>
        [XmlArray("index")]
        [XmlArrayItem("entry")]
        public List<ModuleIndexEntry> IndexEntries { get; set; } = new();

        /// <summary>
        /// Deserializes through the shared helper; the result is only as complete as the file, so
        /// missing list elements keep their defaults.
        /// </summary>
        public static ModuleConfigurationPersistable Load(string filePath)
        {
            return XmlSerializationHelper.LoadFromFile<ModuleConfigurationPersistable>(filePath);
        }

        /// <summary>
        /// The application's description fills both Summary and Description, and Authors is fixed
        /// to "Unknown". The icon is copied only when its type is Url. Each package reference path
        /// of every designer becomes a Metadata entry with no target, and Files starts empty.
        /// </summary>
        public static ModuleConfigurationPersistable CreateFromApplication(ApplicationPersistable application)
        {
            var package = new ModuleConfigurationPersistable
            {
                Id = application.Name,
                Version = application.Version,
                SupportedClientVersions = null,
                Summary = application.Description,
                Description = application.Description,
                Authors = "Unknown",
                IconUrl = application.IconType == IconType.Url
                    ? application.Icon
                    : null,
                AbsolutePath = application.AbsolutePath,
                Metadata = application.GetDesigners()
                    .SelectMany(x => x.GetPackageReferencesPaths())
                    .Select(x => new PackageMetadata
                    {
                        Src = x,
                        Target = null
                    })
                    .ToList(),
                Files = []
            };
            return package;
        }

        /// <summary>
        /// Builds a placeholder for an installed module whose local spec could not be found: only
        /// Id and Version carry data, the flag is set, and every list is empty so callers can
        /// enumerate without null checks.
        /// </summary>
        public static ModuleConfigurationPersistable CreateLocalPackageNotFound(InstalledModule module)
        {
            var package = new ModuleConfigurationPersistable
            {
                Id = module.ModuleId,
                Version = module.Version,
                SupportedClientVersions = null,
                LocalPackageNotFound = true,
                Templates = new List<ModuleTemplate>(),
                Decorators = new List<PackageDecorator>(),
                FactoryExtensions = new List<PackageFactoryExtension>(),
                Interoperability = new List<PackageInteroperability>(),
                Dependencies = new List<ModuleDependency>(),
                Files = new List<PackageFile>(),
                Metadata = new List<PackageMetadata>()
            };
            return package;
        }

        /// <summary>
        /// Reconciles the legacy metadataOnly attribute with includeAssets on each dependency,
        /// first the top-level ones and then those listed under each interoperability entry.
        /// </summary>
        public override void OnAfterDeserialization()
        {
            foreach (var dependency in Dependencies)
            {
                dependency.OnAfterDeserialization();
            }

            foreach (var dependency in Interoperability.SelectMany(x => x.Dependencies))
            {
                dependency.OnAfterDeserialization();
            }
        }

        /// <summary>
        /// Loads every Designer entry from disk; ToList makes the loads happen here, so a missing
        /// or bad file throws from this call, not later during enumeration.
        /// </summary>
        public IEnumerable<ApplicationDesignerPersistable> GetDesignersForInstallation()
        {
            return IndexEntries
                .Where(x => x.Type == ModuleIndexEntryType.Designer)
                .Select(x => ApplicationDesignerPersistable.Load(Path.Combine(DirectoryPath, x.Location)))
                .ToList();
        }

        /// <summary>
        /// A settings entry applies when any target Id equals either the designer's Id or its Name.
        /// </summary>
        public IEnumerable<DesignerSettingsPersistable> GetDesignerSettingsForInstallation(ApplicationDesignerPersistable designer)
        {
            return IndexEntries
                .Where(x => x.Type == ModuleIndexEntryType.DesignerSettings && x.Targets.Any(t => t.Id == designer.Id || t.Id == designer.Name))
                .Select(x => DesignerSettingsPersistable.Load(Path.Combine(DirectoryPath, x.Location), $"{Id} {Version}"))
                .ToList();
        }

        /// <summary>
        /// Concatenates two sources: the designer references of this module's designers whose Id
        /// matches, which loads all designers from disk first, and a reference for each settings
        /// entry targeting the designer by Id or Name, tagged with this module's Id.
        /// </summary>
        public IList<DesignerSettingsReference> GetDesignerSettingsReferences(ApplicationDesignerPersistable forDesigner)
        {
            return GetDesignersForInstallation()
                .Where(x => x.Id == forDesigner.Id)
                .SelectMany(x => x.DesignerReferences)
                .Concat(IndexEntries
                    .Where(x => x.Type == ModuleIndexEntryType.DesignerSettings && x.Targets.Any(t => t.Id == forDesigner.Id || t.Id == forDesigner.Name))
                    .Select(x => DesignerSettingsReference.Create(x.Id, x.Name, Id)))
                .ToList();
        }

        /// <summary>
        /// Unlike settings, a package entry also applies to every designer when a target Id is the
        /// wildcard "*".
        /// </summary>
        public IEnumerable<PackageModelPersistable> GetPackagesForInstallation(ApplicationDesignerPersistable designer)
        {
            return IndexEntries
                .Where(x => x.Type == ModuleIndexEntryType.Package && x.Targets.Any(d => d.Id == designer.Id || d.Id == designer.Name || d.Id == "*"))
                .Select(x => PackageModelPersistable.Load(Path.Combine(DirectoryPath, x.Location), false))
                .ToList();
        }

        /// <summary>
        /// Returns null when no settings entry has this id; SingleOrDefault throws if two entries
        /// share it.
        /// </summary>
        public DesignerSettingsPersistable GetDesignerSetting(string settingsId)
        {
            var entry = IndexEntries.SingleOrDefault(x => x.Type == ModuleIndexEntryType.DesignerSettings && x.Id == settingsId);
            if (entry == null)
            {
                return null;
            }

            return DesignerSettingsPersistable.Load(Path.Combine(DirectoryPath, entry.Location), $"{Id} {Version}");
        }

        /// <summary>
        /// Same lookup rule as GetDesignerSetting: null when no Package entry matches, an exception
        /// when more than one does.
        /// </summary>
        public PackageModelPersistable GetPackage(string packageId)
        {
            var entry = IndexEntries.SingleOrDefault(x => x.Type == ModuleIndexEntryType.Package && x.Id == packageId);
            if (entry == null)
            {
                return null;
            }

            return PackageModelPersistable.Load(Path.Combine(DirectoryPath, entry.Location), false);
        }

        /// <summary>
        /// First throws InvalidOperationException when no item matches, and the catch rewraps it
        /// with the id and type. The default-case exception is not an InvalidOperationException, so
        /// it escapes unwrapped.
        /// </summary>
        public IConfigurablePackageItem GetIConfigurablePackageItem(ModuleItemType itemType, string itemId)
        {
            try
            {
                switch (itemType)
                {
                    case ModuleItemType.Template:
                        return Templates.First(x => x.Id == itemId);
                    case ModuleItemType.Decorator:
                        return Decorators.First(x => x.Id == itemId);
                    case ModuleItemType.FactoryExtension:
                        return FactoryExtensions.First(x => x.Id == itemId);
                    default:
                        throw new Exception($"Unknown ModuleItemType : {itemType}");
                }
            }
            catch (InvalidOperationException e)
            {
                throw new Exception($"Can't find Package item config {itemId}, ({itemType})", e);
            }
        }

        /// <summary>
        /// Each Metadata Src is combined with DirectoryPath; a Src naming a folder contributes all
        /// recognised files in that folder.
        /// </summary>
        public IEnumerable<IModuleInclude> GetIncludes()
        {
            return Metadata
                .SelectMany(x => GetIncludesFromPath(Path.Combine(DirectoryPath, x.Src), x.GetTargets()))
                .ToList();
        }

        /// <summary>
        /// An unparseable or null version counts as stable; for example "2.0.0-beta" returns true
        /// and "2.0.0" returns false.
        /// </summary>
        public bool IsPrerelease()
        {
            return NuGetVersion.TryParse(Version, out var version) && version.IsPrerelease;
        }

        /// <summary>
        /// A directory expands to its top-level files only, so subfolders are not searched. Each
        /// file is matched by suffix to one include type, which loads it in its constructor, and a
        /// file matching none yields an empty result.
        /// </summary>
        private IEnumerable<IModuleInclude> GetIncludesFromPath(string fullPath, IEnumerable<ModuleIncludeTarget> targets)
        {
            if (System.IO.Directory.Exists(fullPath))
            {
                return System.IO.Directory.EnumerateFiles(fullPath, "*", System.IO.SearchOption.TopDirectoryOnly)
                    .SelectMany(x => GetIncludesFromPath(x, targets))
                    .ToList();
            }

            if (fullPath.EndsWith(ModulePackageInclude.FileExtension))
            {
                return [new ModulePackageInclude(fullPath, targets)];
            }

            if (fullPath.EndsWith(ModuleDesignerInclude.FileExtension))
            {
                return [new ModuleDesignerInclude(fullPath, targets)];
            }

            if (fullPath.EndsWith(ModuleDesignerSettingsInclude.FileExtension))
            {
                return [new ModuleDesignerSettingsInclude(fullPath, targets)];
            }

            return Array.Empty<IModuleInclude>();
        }

        /// <summary>
        /// Writes only when the content has changed; the false argument is passed through
        /// unchanged.
        /// </summary>
        public void Save(string path)
        {
            SaveIfChanged(path, false);
        }

        /// <summary>
        /// Formats as id and version joined by a dot, for example "Acme.Core.1.2.0".
        /// </summary>
        public override string ToString()
        {
            return $"{Id}.{Version}";
        }
    }
}
