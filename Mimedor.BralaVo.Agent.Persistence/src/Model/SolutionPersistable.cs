/*
 * Models a solution file: its identity, display data, the relative paths of its metadata and
 * module cache folders, and references to the application files it contains. Create validates
 * input and builds a new instance at the current format version, and the folder paths are resolved
 * against the solution file's directory. Applications are loaded on demand from their referenced
 * files, each linked back to this solution, and CreateCopy chains Create, Save, per-application
 * copying and id remapping to duplicate the whole solution. GetModuleConfiguration reads a cached
 * module spec and attaches installation settings from an installed module entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Common.Types;
using Mimedor.BralaVo.CrossPlatform;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.Persistence;
using Mimedor.Utils;
using IconType = Mimedor.BralaVo.Common.Types.IconType;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    [XmlRoot("solution")]
    public class SolutionPersistable : PersistableBase<SolutionPersistable>, ISolutionPersistable
    {
        /// <summary>
        /// Version stamped on new solutions and compared against the stored version by
        /// RequiresMigration.
        /// </summary>
        public static string CurrentVersion = "3.3.0";

        public static SolutionPersistable Load(string filePath)
        {
            return XmlSerializationHelper.LoadFromFile<SolutionPersistable>(filePath);
        }

        public static SolutionPersistable Create(
            string name, 
            string description, 
            string icon,
            IconType? iconType,
            string solutionFileAbsolutePath, 
            string metadataRelativePath = "Mimedor.Metadata",
            string modulesCacheRelativePath = ".mimedor/modules")
        {
            // Name, metadata path and file path must be non-blank; description, icon, icon type
            // and cache path may be null.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new Exception("name is mandatory");
            }

            if (string.IsNullOrWhiteSpace(metadataRelativePath))
            {
                throw new Exception("metadataRelativePath is mandatory");
            }

            if (string.IsNullOrWhiteSpace(solutionFileAbsolutePath))
            {
                throw new Exception("solutionFileAbsolutePath is mandatory");
            }

            // The id is a fresh lower-case GUID string and the version is always CurrentVersion.
            return new SolutionPersistable
            {
                Id = Guid.NewGuid().ToString().ToLower(),
                Name = name,
                Description = description,
                Version = CurrentVersion,
                Icon = icon,
                IconType = iconType,
                AbsolutePath = solutionFileAbsolutePath, 
                MetadataRelativePath = metadataRelativePath,
                ModuleCacheRelativePath = modulesCacheRelativePath
            };
        }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("version")]
        public string Version { get; set; }

        [XmlElement("icon")]
        public string Icon { get; set; }

        [XmlElement("iconType")]
        public IconType? IconType { get; set; }

        /// <summary>
        /// Maps between the internal icon enum and the Mimedor.Persistence one. A null value stays
        /// null in both directions.
        /// </summary>
        Mimedor.Persistence.IconType? ISolutionPersistable.IconType
        {
            get => IconType?.ToSdk();
            set => IconType = value?.ToInternal();
        }

        [XmlArray("applications"), XmlArrayItem("application")]
        public List<ApplicationReference> ApplicationReferences { get; set; } = new();

        [XmlElement("metadataRelativePath")] public string MetadataRelativePath { get; set; }

        [XmlElement("modulesCacheRelativePath")]
        public string ModuleCacheRelativePath { get; set; }

        [XmlElement("lastUsedApplicationTemplate")]
        public ApplicationTemplateReference LastUsedApplicationTemplate { get; set; }

        /// <summary>
        /// Combining a single-element array just yields the solution file's directory, which is
        /// then expanded to a full path.
        /// </summary>
        public string RootLocation => Path.GetFullPath(Path.Combine(new string[]
        {
            Path.GetDirectoryName(this.AbsolutePath)
        }));

        /// <summary>
        /// The relative metadata path is resolved against the solution file's directory, e.g. a
        /// solution file in /repo with the default resolves to /repo/Mimedor.Metadata.
        /// </summary>
        [XmlIgnore]
        public string MetadataAbsolutePath => 
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(this.AbsolutePath), this.MetadataRelativePath)) ??
            "";

        /// <summary>
        /// Falls back to ".mimedor/modules" when the file has no modulesCacheRelativePath element
        /// and the property stays null.
        /// </summary>
        [XmlIgnore]
        public string ModulesCacheAbsolutePath =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(this.AbsolutePath), this.ModuleCacheRelativePath ?? Path.Combine(".mimedor", "modules"))) ??
            "";

        /// <summary>
        /// Directory holding the solution file; GetPathRelativeToDirectory measures paths from
        /// here.
        /// </summary>
        [XmlIgnore]
        public string Directory => Path.GetDirectoryName(this.AbsolutePath);

        [XmlIgnore]
        public int RequiresMigration
        {
            get
            {
                // The result is positive when CurrentVersion is newer than the stored one, zero
                // when equal and negative when the file is newer; a missing version counts as
                // 0.0.0.
                var version = this.Version ?? "0.0.0";
                // A three-character version such as "3.3" becomes "3.3.0" before parsing.
                if (version.Length == 3)
                {
                    version += ".0";
                }

                // Three specific stored versions report 1 without any parsing, even though a plain
                // comparison against 3.3.0 would give a negative result for them.
                return version is "4.5.19" or "4.5.20" or "4.5.22-a" ?
                    1 :
                    Mimedor.BralaVo.Common.NuGet.Versioning.SemanticVersion.Parse(Model.SolutionPersistable.CurrentVersion)
                        .CompareTo(Mimedor.BralaVo.Common.NuGet.Versioning.SemanticVersion.Parse(version));
            }
        }

        public List<ApplicationPersistable> GetApplications()
        {
            var result = new List<ApplicationPersistable>();
            // Loads every referenced application file on each call, in reference order.
            foreach (var reference in ApplicationReferences)
            {
                result.Add(GetApplication(reference.Id));
            }

            return result;
        }

        IReadOnlyCollection<IApplicationPersistable> ISolutionPersistable.GetApplications()
        {
            return GetApplications();
        }

        public ApplicationPersistable GetApplication(string applicationId)
        {
            var result = XmlSerializationHelper.LoadFromFile<ApplicationPersistable>(GetApplicationPath(applicationId));
            // Linking the loaded application to this instance lets it reach the solution that
            // resolved its path.
            result.Solution = this;
            return result;
        }

        IApplicationPersistable ISolutionPersistable.GetApplication(string applicationId)
        {
            return GetApplication(applicationId);
        }

        public string GetApplicationPath(string applicationId)
        {
            // Unknown ids throw; SingleOrDefault also throws if two references share an id.
            var reference = ApplicationReferences.SingleOrDefault(x => x.Id == applicationId);
            if (reference == null)
            {
                throw new Exception($"Application with id {applicationId} could not be found");
            }
            // Reference paths are stored relative to the directory holding the solution file.
            return Path.Combine(Path.GetDirectoryName(this.AbsolutePath), reference.RelativePath);
        }

        public string GetPathRelativeToDirectory(string path)
        {
            return Path.GetRelativePath(Directory, path);
        }

        public void Update(string name, string description, string icon, IconType? iconType)
        {
            // Same name rule as Create; the other three values are overwritten even when null.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new Exception("name is mandatory");
            }

            Name = name;
            Description = description;
            Icon = icon;
            IconType = iconType;
        }

        public void AddApplicationReference(ApplicationPersistable application, string solutionFolder = null)
        {
            // Duplicate ids are rejected so the id lookups elsewhere, which use Single or
            // SingleOrDefault, stay unambiguous.
            if (ApplicationReferences.Any(x => x.Id == application.Id))
            {
                throw new Exception($"Cannot add application [{application.Name}] to solution as it already exists");
            }

            ApplicationReferences.Add(new ApplicationReference(
                id: application.Id,
                name: application.Name,
                relativePath: Path.GetRelativePath(DirectoryPath, application.AbsolutePath),
                solutionFolder: solutionFolder));
        }

        public void RemoveApplicationReference(string applicationId)
        {
            // Single throws when the id is absent, so removing an unknown application fails
            // instead of being ignored.
            ApplicationReferences.Remove(ApplicationReferences.Single(x => x.Id == applicationId));
        }

        public void Save()
        {
            SaveIfChanged();
        }

        public override string ToString()
        {
            return $"{Name} ({AbsolutePath})";
        }

        public void UpdateApplicationSolutionFolder(string applicationId, string solutionFolder)
        {
            // Throws for an unknown id, as RemoveApplicationReference does.
            ApplicationReferences.Single(x => x.Id == applicationId).SolutionFolder = solutionFolder;
        }

        public SolutionPersistable CreateCopy(
            string absolutePath, 
            string name)
        {
            // A null name keeps the current name; the copy gets a new id and is saved before any
            // application is copied.
            var result = Create(
                name: name ?? Name,
                description: Description,
                icon: Icon,
                iconType: IconType,
                solutionFileAbsolutePath: absolutePath);
            result.Save();
            var copyMap = new Dictionary<string, IIdentifiablePersistable>();
            foreach (var application in GetApplications())
            {
                // Each occurrence of the old solution name in the application name, folder and
                // relative location is swapped for the new one, e.g. old Shop and new Store turn
                // Shop.Api into Store.Api; with a null name nothing changes.
                var appName = application
                    .Name.Replace(Name, name ?? Name);
                var relativePath = this.GetPathRelativeToDirectory(application.DirectoryPath)
                    .Replace(Name, name ?? Name);
                var copy = application.SaveCopy(
                    absolutePath: Path.Combine(result.Directory, relativePath, $"{appName}.application.config"),
                    name: appName,
                    relativeLocation: application.RelativeLocation.Replace(Name, name ?? Name),
                    out var appCopyMap);
                // Each copy is referenced from the new solution, and its map from old ids to
                // copied items is merged into one map; a key seen twice makes Dictionary.Add
                // throw.
                result.AddApplicationReference(copy);
                foreach (var entry in appCopyMap)
                {
                    copyMap.Add(entry.Key, entry.Value);
                }
            }

            // Only after every application is copied can cross-application references be
            // redirected through the merged map; the solution is then saved again.
            result.ReplaceTargetIds(Name, copyMap);
            result.Save();
            return result;
        }

        public void ReplaceTargetIds(string nameToReplace, IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            foreach (var application in GetApplications())
            {
                application.ReplaceTargetIds(copyMap, nameToReplace);
            }
        }

        /// <summary>
        /// Looks in the cache folder named moduleId.version, e.g. A.B.1.2.0 for module A.B at
        /// 1.2.0, for a single top-level .imodspec file; more than one makes SingleOrDefault throw.
        /// </summary>
        public ModuleConfigurationPersistable GetModuleConfiguration(InstalledModule installedModule, bool throwIfNotFound = false)
        {
            var modulePackageVersionFolder = $"{installedModule.ModuleId}.{installedModule.Version}";
            var moduleSpecPackageLocation = Path.Combine(ModulesCacheAbsolutePath, modulePackageVersionFolder);
            var moduleConfig = XmlSerializationHelper.LoadFromDirectory<ModuleConfigurationPersistable>(moduleSpecPackageLocation, "*.imodspec", System.IO.SearchOption.TopDirectoryOnly)
                .SingleOrDefault();

            if (throwIfNotFound && moduleConfig is null)
            {
                throw new Exception($"No module file (.imodspec) could not be loaded at path: {moduleSpecPackageLocation}");
            }

            // Without throwIfNotFound, a missing spec yields a placeholder from
            // CreateLocalPackageNotFound instead of null.
            moduleConfig ??= ModuleConfigurationPersistable.CreateLocalPackageNotFound(installedModule);

            // Installation settings come from the installed module entry, replacing whatever the
            // loaded spec object held.
            moduleConfig.InstallationSettings = new ModuleInstallationSettings(
                enableFactoryExtensions: installedModule.EnableFactoryExtensions,
                installDesigners: installedModule.InstallDesigners,
                installTemplateOutputs: installedModule.InstallTemplateOutputs,
                installDesignerMetadata: installedModule.InstallDesignerMetadata,
                installApplicationSettings: installedModule.InstallApplicationSettings);
            return moduleConfig;
        }
    }
}
