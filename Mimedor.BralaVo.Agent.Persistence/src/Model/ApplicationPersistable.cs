/*
 * Persists an application's configuration as XML rooted at an "application" element, and manages
 * the designers, installed modules and files kept in the application's folder. Each
 * MetadataLocations entry points at a designer config file relative to that folder; designers are
 * loaded on demand and cached per instance, keyed by the id or name used to ask for them.
 * Installed modules live in a separate modules.config that is read on first access to Modules and
 * written by SaveAllChanges, which also saves every designer and package and recomputes
 * MinClientVersion before calling SaveIfChanged. UpstallModules installs modules in three ordered
 * phases, and the rename and copy methods rewrite package names, paths and references so they
 * follow Name.
 */
using System;
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.Common.Types;
using Mimedor.BralaVo.CrossPlatform.IO;
using System.IO;
using System.Linq;
using Mimedor.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Events;
using System.Xml.Serialization;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;
using IconType = Mimedor.BralaVo.Common.Types.IconType;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    /// <summary>
    /// Members marked XmlIgnore are left out of the XML, so the status flags, Modules, Solution and
    /// the explicit interface members exist only in memory.
    /// </summary>
    [XmlRoot("application")]
    public class ApplicationPersistable : PersistableBase<ApplicationPersistable>, IApplicationPersistable
    {
        #region Public properties

        /// <summary>
        /// Elsewhere in this class the file name is built from a literal ".application.config"
        /// suffix rather than from this constant, so changing it alone does not change those paths.
        /// </summary>
        public const string FileExtension = "application.config";

        /// <summary>
        /// Indicates that the .mimedor directory was not found.
        /// </summary>
        [XmlIgnore]
        public bool FileNotFound { get; private set; }

        /// <summary>
        /// Indicates that an exception occurred during loading of the application.config.
        /// </summary>
        [XmlIgnore]
        public Exception LoadException { get; private set; }

        /// <summary>
        /// When the XML has no version attribute, the initializer's value of 1.0.0 stays in place.
        /// </summary>
        [XmlAttribute("version")]
        public string Version { get; set; } = "1.0.0";

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("minClientVersion")]
        public string MinClientVersion { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("icon")]
        public string Icon { get; set; }

        [XmlElement("iconType")]
        public IconType? IconType { get; set; }

        /// <summary>
        /// Maps the nullable internal icon type to and from the SDK type; a null value stays null
        /// in both directions.
        /// </summary>
        [XmlIgnore]
        Mimedor.Persistence.IconType? IApplicationPersistable.IconType
        {
            get { return this.IconType?.ToSdk(); }
            set { this.IconType = value?.ToInternal(); }
        }

        [XmlAttribute("location")]
        public string RelativeLocation { get; set; }

        /// <summary>
        /// Defaults to UseElementName when the attribute is absent.
        /// </summary>
        [XmlAttribute("metadataNamingConvention")]
        public MetadataNamingConvention MetadataNamingConvention { get; set; } = MetadataNamingConvention.UseElementName;

        /// <summary>
        /// Unlike IconType this enum is not nullable, so both directions always convert a value.
        /// </summary>
        [XmlIgnore]
        Mimedor.Persistence.MetadataNamingConvention IApplicationPersistable.MetadataNamingConvention
        {
            get { return this.MetadataNamingConvention.ToSdk(); }
            set { this.MetadataNamingConvention = value.ToInternal(); }
        }

        [XmlElement("applicationTemplate")]
        public ApplicationTemplateReference ApplicationTemplate { get; set; }

        Mimedor.Persistence.IApplicationTemplateReference IApplicationPersistable.ApplicationTemplate => ApplicationTemplate;

        [XmlArray("creationSettings")]
        [XmlArrayItem("setting")]
        public List<ApplicationCreationSetting> CreationSettings { get; set; }

        /// <summary>
        /// Not stored in application.config: the list comes from modules.config through
        /// InstalledModules, so the first read of Modules loads that file from disk.
        /// </summary>
        [XmlIgnore]
        public List<InstalledModule> Modules => InstalledModules.Modules;

        [XmlIgnore]
        IEnumerable<Mimedor.Persistence.IInstalledModule> IApplicationPersistable.Modules => Modules;

        [XmlArray("metadata")]
        [XmlArrayItem("location")]
        public List<ApplicationMetadataLocation> MetadataLocations { get; set; }

        [XmlIgnore]
        IEnumerable<IApplicationMetadataLocationPersistable> IApplicationPersistable.MetadataLocations => MetadataLocations;

        [XmlArray("moduleSettings")]
        [XmlArrayItem("group")]
        public List<ApplicationModuleSettingsPersistable> ModuleSettingGroups { get; set; }

        /// <summary>
        /// The ??= stores a new empty list on first access, so later reads and the XML both see the
        /// same list; each access returns a new wrapper around that list.
        /// </summary>
        [XmlIgnore]
        Mimedor.Persistence.IApplicationModuleSettingsPersistableCollection IApplicationPersistable.ModuleSettingGroups => new ApplicationModuleSettingsPersistableCollection(this, ModuleSettingGroups ??= new List<ApplicationModuleSettingsPersistable>());

        /// <summary>
        /// A null MinClientVersion always counts as compatible. Otherwise the client version must
        /// not be lower: with MinClientVersion "4.2.0" and a client at 4.1.0, CompareTo is negative
        /// and the result is false.
        /// </summary>
        [XmlIgnore]
        public bool IsCompatibleWithClientVersion => MinClientVersion == null || !(ClientVersion.SemanticVersion.CompareTo(SemanticVersion.Parse(MinClientVersion)) < 0);

        [XmlIgnore]
        public ISolutionPersistable Solution { get; internal set; }
        #endregion
        #region Public methods

        /// <summary>
        /// Every collection starts null. Of the factories shown, only Create and SaveCopy assign
        /// MetadataLocations, and the designer lookups enumerate that list.
        /// </summary>
        public ApplicationPersistable()
        {
            LoadException = null;
            Id = null;
            Name = null;
            MinClientVersion = null;
            Description = null;
            Icon = null;
            RelativeLocation = null;
            ApplicationTemplate = null;
            CreationSettings = null;
            MetadataLocations = null;
            ModuleSettingGroups = null;
            _installedModules = null;
        }

        /// <summary>
        /// The path is normalised to a full path before anything else derives folders from it.
        /// </summary>
        public ApplicationPersistable(string filePath)
            : this()
        {
            AbsolutePath = Path.GetFullPath(filePath);
        }

        /// <summary>
        /// Goes through the loader with caching enabled; use Reload or the skipCache overload for a
        /// fresh read.
        /// </summary>
        public static ApplicationPersistable Load(string filePath)
        {
            return Load(filePath, skipCache: false);
        }

        public static ApplicationPersistable Load(string filePath, bool skipCache)
        {
            return XmlSerializationHelper.LoadFromFile<ApplicationPersistable>(filePath, skipCache: skipCache);
        }

        /// <summary>
        /// Returns a new instance read from the same path with the cache bypassed; the instance
        /// passed in is not changed.
        /// </summary>
        public static ApplicationPersistable Reload(ApplicationPersistable application)
        {
            return XmlSerializationHelper.LoadFromFile<ApplicationPersistable>(application.AbsolutePath, skipCache: true);
        }

        /// <summary>
        /// Builds a placeholder for an application whose file was not found. FileNotFound set to
        /// true makes Delete skip the base delete, and MetadataLocations is left null.
        /// </summary>
        public static ApplicationPersistable CreateForNotFound(string applicationId)
        {
            return new ApplicationPersistable
            {
                Id = applicationId,
                Name = "Error: Not Found!",
                FileNotFound = true,
                Icon = "question-circle",
                IconType = Mimedor.BralaVo.Common.Types.IconType.Fluent
            };
        }

        /// <summary>
        /// Placeholder that carries the exception from a failed load; FileNotFound stays false, so
        /// Delete still runs the base delete.
        /// </summary>
        public static ApplicationPersistable CreateForLoadException(string applicationId, Exception exception)
        {
            return new ApplicationPersistable
            {
                Id = applicationId,
                Name = "Exception occurred loading.",
                LoadException = exception
            };
        }

        /// <summary>
        /// Builds a new in-memory application with a fresh GUID id and an empty designer list;
        /// nothing is written to disk here.
        /// </summary>
        public static ApplicationPersistable Create(string absolutePath, string name, string description, string relativeLocation, string icon, IconType? iconType)
        {
            // A null or empty name is rejected before any object is built.
            if (string.IsNullOrEmpty(name))
            {
                throw new Exception("Name is mandatory");
            }

            var result = new ApplicationPersistable(absolutePath)
            {
                Id = Guid.NewGuid().ToString(),
                Name = name,
                Description = description,
                Icon = icon,
                IconType = iconType,
                RelativeLocation = relativeLocation,
                MetadataLocations = new List<ApplicationMetadataLocation>()
            };

            foreach (var item in result.MetadataLocations)
            {
                item.FullLocationPath = Path.Combine(result.DirectoryPath, item.RelativeLocation);
            }

            return result;
        }

        /// <summary>
        /// Overwrites every listed field with the given values, nulls included. It neither saves
        /// nor renames files; SynchronizeUnderlyingFiles does the renaming.
        /// </summary>
        public void Update(string name, string description, string relativeLocation, string icon, IconType? iconType, MetadataNamingConvention metadataNamingConvention)
        {
            Name = name;
            Description = description;
            Icon = icon;
            IconType = iconType;
            RelativeLocation = relativeLocation;
            MetadataNamingConvention = metadataNamingConvention;
        }

        /// <summary>
        /// Returns whether a designer with the specified <paramref name="designerId"/> exists in this application.
        /// </summary>
        /// <param name="designerId">The ID of the designer of interest.</param>
        /// <returns><c>true</c> if a designer with the specified ID exists, otherwise <c>false</c>.</returns>
        public bool HasDesigner(string designerId)
        {
            // Matches either the Id or the Name of a location, so callers may pass either one.
            return MetadataLocations.Any(x => x.Id == designerId || x.Name == designerId);
        }

        /// <summary>
        /// Gets the file location of the designer with the specified <paramref name="designerId"/>."
        /// </summary>
        /// <param name="designerId">The ID of the designer of interest.</param>
        /// <returns>The absolute file path location of the designer.</returns>
        public string GetDesignerFile(string designerId)
        {
            // Checks the argument and then existence before GetDesignerReference, whose Single
            // would otherwise throw a less descriptive exception.
            if (designerId == null)
            {
                throw new ArgumentNullException(nameof(designerId));
            }

            if (!HasDesigner(designerId))
            {
                throw new Exception($"Designer [Id: {designerId}] does not exist in application {Name} [{Id}]");
            }

            // The relative location is resolved against the folder that holds the application
            // file.
            return Path.Combine(Path.GetDirectoryName(AbsolutePath), GetDesignerReference(designerId).RelativeLocation);
        }

        /// <summary>
        /// Returns whether a designer with the specified <paramref name="designerId"/> exists and is
        /// written to disk in this application.
        /// </summary>
        /// <param name="designerId">The ID of the designer of interest.</param>
        /// <returns>The requested designer, or <c>null</c> if one does not exist with the ID of <paramref name="designerId"/>.</returns>
        public ApplicationDesignerPersistable TryGetDesigner(string designerId)
        {
            // A designer that is registered but has no file on disk gives null; an id that is not
            // registered at all throws from GetDesignerFile instead.
            if (!FileSystem.Exists(GetDesignerFile(designerId)))
            {
                return null;
            }

            // The cache key is the exact string passed in, so asking for the same designer by Id
            // and then by Name loads and caches it twice.
            if (!_designersCache.TryGetValue(designerId, out var designer))
            {
                designer = ApplicationDesignerPersistable.Load(GetDesignerFile(designerId));
                _designersCache.Add(designerId, designer);
            }

            // The back-reference is set again on every call, cached copies included, so the
            // designer always points at this instance.
            designer.Application = this;
            return designer;
        }

        /// <summary>
        /// Returns the designer with the specified <paramref name="designerId"/> in this application.
        /// </summary>
        /// <param name="designerId">The ID of the designer of interest.</param>
        /// <returns>The designer with the specifed <paramref name="designerId"/>.</returns>
        public ApplicationDesignerPersistable GetDesigner(string designerId)
        {
            // Turns the null from TryGetDesigner into an exception naming the expected file path.
            var result = TryGetDesigner(designerId);
            if (result == null)
            {
                throw new Exception("Designer could not be found at location: " + GetDesignerFile(designerId));
            }

            return result;
        }

        /// <summary>
        /// Returns the <see cref="ApplicationMetadataLocation"/> information for the designer with the specified <paramref name="designerId"/>.
        /// </summary>
        /// <param name="designerId">The ID of the designer of interest.</param>
        /// <returns>The <see cref="ApplicationMetadataLocation"/> for the designer with <paramref name="designerId"/>.</returns>
        public ApplicationMetadataLocation GetDesignerReference(string designerId)
        {
            // Matches on Id, or on Name when the location has no Id. Single throws when no entry
            // matches or when more than one does.
            return MetadataLocations.Single(x => (x.Id ?? x.Name) == designerId);
        }

        Mimedor.Persistence.IApplicationDesignerPersistable IApplicationPersistable.TryGetDesigner(string designerId)
        {
            return TryGetDesigner(designerId);
        }

        Mimedor.Persistence.IApplicationDesignerPersistable IApplicationPersistable.GetDesigner(string designerId)
        {
            return GetDesigner(designerId);
        }        
        Mimedor.Persistence.IApplicationMetadataLocationPersistable IApplicationPersistable.GetDesignerReference(string designerId)
        {
            return GetDesignerReference(designerId);
        }

        /// <summary>
        /// Returns all the designers in this application.
        /// </summary>
        public IEnumerable<ApplicationDesignerPersistable> GetDesigners()
        {
            // Uses the existing cache, so designers already loaded by this instance are not read
            // from disk again.
            return GetDesigners(false);
        }

        /// <summary>
        /// Returns all the designers in this application.
        /// </summary>
        /// <param name="invalidateCache"><c>true</c> if caches should be invalidated and reloaded from the filesystem.</param>
        public IEnumerable<ApplicationDesignerPersistable> GetDesigners(bool invalidateCache)
        {
            // Clearing the cache makes every designer below load again from its file.
            if (invalidateCache)
            {
                _designersCache.Clear();
            }
            // ToList loads all designers at once, so one registered designer whose file is missing
            // makes GetDesigner throw for the whole call.
            return MetadataLocations.Select(x => GetDesigner(x.Id ?? x.Name)).ToList();
        }

        /// <summary>
        /// Per-instance cache of loaded designers, filled by TryGetDesigner and cleared by
        /// GetDesigners(true) or trimmed by UninstallDesigner.
        /// </summary>
        private readonly Dictionary<string, ApplicationDesignerPersistable> _designersCache = new Dictionary<string, ApplicationDesignerPersistable>();

        IEnumerable<IApplicationDesignerPersistable> IApplicationPersistable.GetDesigners()
        {
            return GetDesigners();
        }

        /// <summary>
        /// Recomputes each location's absolute path from the application folder and its relative
        /// location.
        /// </summary>
        public override void Load()
        {
            foreach (var designerLocation in MetadataLocations)
            {
                designerLocation.FullLocationPath = Path.Combine(DirectoryPath, designerLocation.RelativeLocation);
            }
        }

        /// <summary>
        /// Module ids are compared without regard to case, so "Mimedor.Foo" and "mimedor.foo" count
        /// as the same module.
        /// </summary>
        private void InstallModule(ModuleConfigurationPersistable module, ModuleInstallationSettings settings)
        {
            if (Modules.Any(x => x.ModuleId.Equals(module.Id, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new Exception("Module '" + module.Id + "' is already installed.");
            }

            // The entry copies id, version and supported client versions from the module config
            // and the install flags from the settings.
            Modules.Add(new InstalledModule(
                moduleId: module.Id,
                version: module.Version,
                enableFactoryExtensions: settings.EnableFactoryExtensions,
                installDesigners: settings.InstallDesigners,
                installTemplateOutputs: settings.InstallTemplateOutputs,
                installDesignerMetadata: settings.InstallDesignerMetadata,
                installApplicationSettings: settings.InstallApplicationSettings,
                supportedClientVersions: module.SupportedClientVersions));
        }

        /// <summary>
        /// Removes only the entry in the installed module list and returns it, or null when none
        /// matches; designers and settings are left untouched. SingleOrDefault throws if two
        /// entries match without regard to case.
        /// </summary>
        public InstalledModule UninstallModule(string moduleId)
        {
            var module = Modules.SingleOrDefault(m => m.ModuleId.Equals(moduleId, StringComparison.InvariantCultureIgnoreCase));
            if (module != null)
            {
                Modules.Remove(module);
            }

            return module;
        }

        /// <summary>
        /// Removes the old entry and adds a new one, so the updated module moves to the end of the
        /// list. Updating a module that is not installed throws.
        /// </summary>
        private void UpdateModule(ModuleConfigurationPersistable module, ModuleInstallationSettings settings)
        {
            var currentModule = Modules.SingleOrDefault(m => m.ModuleId.Equals(module.Id, StringComparison.InvariantCultureIgnoreCase));

            if (currentModule == null)
            {
                throw new Exception("Module '" + module.Id + "' cannot be updated before it has been installed.");
            }

            Modules.Remove(currentModule);
            Modules.Add(new InstalledModule(
                moduleId: module.Id,
                version: module.Version,
                enableFactoryExtensions: settings.EnableFactoryExtensions,
                installDesigners: settings.InstallDesigners,
                installTemplateOutputs: settings.InstallTemplateOutputs,
                installDesignerMetadata: settings.InstallDesignerMetadata,
                installApplicationSettings: settings.InstallApplicationSettings,
                supportedClientVersions: module.SupportedClientVersions));
        }

        /// <summary>
        /// Backing field for the lazy InstalledModules property; once set it is reused for the life
        /// of this instance, so later edits to modules.config on disk are not picked up.
        /// </summary>
        private InstalledModules _installedModules;
        private InstalledModules InstalledModules
        {
            get
            {
                if (_installedModules == null)
                {
                    var moduleConfigPath = Path.Combine(DirectoryPath, "modules.config");
                    // When modules.config does not exist yet, an empty in-memory list bound to
                    // that path is created, and the file appears on the next Save.
                    _installedModules = !FileSystem.Exists(moduleConfigPath)
                        ? new InstalledModules(moduleConfigPath)
                        : XmlSerializationHelper.LoadFromFile<InstalledModules>(moduleConfigPath); ;
                }

                return _installedModules;
            }
        }

        /// <summary>
        /// Same as SaveAllChanges(true), so change events are published.
        /// </summary>
        public void SaveAllChanges()
        {
            SaveAllChanges(true);
        }

        public void SaveAllChanges(bool publishChangedEvent)
        {
            // Modules are saved first; the MinClientVersion computation below reads the same
            // InstalledModules instance.
            InstalledModules.Save();

            foreach (var designer in GetDesigners())
            {
                designer.Save(publishChangedEvent);
                // The package list is copied with ToList before the loop saves packages.
                foreach (var package in designer.GetPackages(false, false).ToList())
                {
                    package.Save(publishChangedEvent);
                    // Each package's domain events are published right after that package is
                    // saved.
                    foreach (var domainEvent in package.DomainEvents)
                    {
                        DomainPublisher.Instance.Publish(domainEvent);
                    }
                }
            }

            // Takes the highest minimum version among the installed modules' supported-client
            // ranges. An unparsable range counts as 0.0.0, and the appended "0.0.0" keeps Max from
            // failing on an empty list. Example: ranges with minimums 4.1.0 and 4.3.0 give 4.3.0.
            MinClientVersion = InstalledModules.Modules
                .Select(x => x.SupportedClientVersions)
                .Append("0.0.0")
                .Max(version => VersionRange.TryParse(version, out var range) ? range.MinVersion : NuGetVersion.Parse("0.0.0"))
                .ToString();

            // Runs after MinClientVersion is set, so the new value is part of what gets saved.
            SaveIfChanged(null);

            if (publishChangedEvent)
            {
                DomainPublisher.Instance.Publish(new ApplicationChangedEvent(this));
            }

        }

        /// <summary>
        /// Ordinal, case-sensitive check. For Name "Shop" it holds only when the file is named
        /// Shop.application.config and its folder is named Shop.
        /// </summary>
        public bool IsFileSystemInSync()
        {
            return Path.GetFileName(AbsolutePath).Equals(Name + ".application.config") &&
                Path.GetFileName(DirectoryPath).Equals(Name);
        }

        /// <summary>
        /// Renames the application folder, then the application file and its deviations log inside
        /// the renamed folder, so that all three follow Name. Example:
        /// /repo/Old/Old.application.config with Name "New" becomes
        /// /repo/New/New.application.config.
        /// </summary>
        public void SynchronizeUnderlyingFiles()
        {
            var applicationDirectoryPath = DirectoryPath;
            var updatedDirectoryPath = Path.Combine(Directory.GetParent(applicationDirectoryPath).FullName, Name);

            if (!Path.GetFullPath(applicationDirectoryPath).Equals(Path.GetFullPath(updatedDirectoryPath)))
            {
                // The folder is moved first, so the file paths below are built from the new folder
                // path.
                Directory.Move(applicationDirectoryPath, updatedDirectoryPath);
            }

            var currentAppFilePath = Path.Combine(updatedDirectoryPath, Path.GetFileName(AbsolutePath));
            var updatedAppFilePath = Path.Combine(updatedDirectoryPath, Name + ".application.config");
            // The file is moved only if its name differs and it exists.
            if (!currentAppFilePath.Equals(updatedAppFilePath) && FileSystem.Exists(currentAppFilePath))
            {
                File.Move(currentAppFilePath, updatedAppFilePath);
            }

            // For Old.application.config the current log name is
            // Old.application.deviations.log.xml, and it becomes
            // New.application.deviations.log.xml.
            var currentChangeLogFilePath = Path.Combine(updatedDirectoryPath, Path.GetFileNameWithoutExtension(AbsolutePath) + ".deviations.log.xml");
            var updatedChangeLogFilePath = Path.Combine(updatedDirectoryPath, Name + ".application.deviations.log.xml");
            if (!currentChangeLogFilePath.Equals(updatedChangeLogFilePath) && FileSystem.Exists(currentChangeLogFilePath))
            {
                File.Move(currentChangeLogFilePath, updatedChangeLogFilePath);
            }

            // AbsolutePath is updated last, after the renames above, so the instance points at the
            // renamed file.
            AbsolutePath = updatedAppFilePath;
        }

        /// <summary>
        /// Rewrites the name and path of every package this application owns after the application
        /// has been renamed from previousName to Name. The changes are saved to the package and
        /// designer files.
        /// </summary>
        public void RenamePackages(string previousName)
        {
            foreach (var designerConfig in GetDesigners())
            {
                foreach (var designerConfigRef in designerConfig.PackageReferences)
                {
                    var package = designerConfigRef.TryLoadPackage();
                    // Packages that belong to another application are skipped.
                    if (package.ApplicationId != Id)
                    {
                        continue;
                    }

                    // The old name is kept so folder segments named after the package can be found
                    // below. A name starting with previousName gets its prefix replaced:
                    // "Old.Domain" becomes "New.Domain".
                    var prevPackageName = package.Name;
                    if (package.Name.StartsWith(previousName))
                    {
                        package.Name = Name + package.Name.Substring(previousName.Length);
                    }

                    package.PreviousAbsolutePath = package.AbsolutePath;
                    // Only path segments from the application's own folder onward are rewritten;
                    // the folders above it keep their names, even one named like the application.
                    var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
                    // Example: application folder /repo/Old and package folder
                    // /repo/Old/Old.Domain split into ["", "repo", "Old"] and ["", "repo", "Old",
                    // "Old.Domain"], so the index starts at 2. Segment 2 becomes "New" and segment
                    // 3 becomes "New.Domain".
                    var pathSegments = package.DirectoryPath.Split(separators);
                    var applicationFolderIndex = DirectoryPath.Split(separators).Length - 1;
                    for (var index = applicationFolderIndex; index < pathSegments.Length; index++)
                    {
                        // A segment equal to the old application name is checked before the
                        // package-name test, and both tests ignore case.
                        if (string.Equals(pathSegments[index], previousName, StringComparison.OrdinalIgnoreCase))
                        {
                            pathSegments[index] = Name;
                        }
                        else if (string.Equals(pathSegments[index], prevPackageName, StringComparison.OrdinalIgnoreCase))
                        {
                            pathSegments[index] = package.Name;
                        }
                    }

                    package.AbsolutePath = Path.Join(string.Join(Path.DirectorySeparatorChar, pathSegments), package.Name + ".pkg.config");
                    // The designer's package reference is updated to the package's new name and
                    // path.
                    designerConfigRef.Name = package.Name;
                    designerConfigRef.AbsolutePath = package.AbsolutePath;

                    // Only designers that provide output targets have elements named with the
                    // application prefix renamed, for example "Old.Api" to "New.Api".
                    if (designerConfig.ProvidesOutputTargets())
                    {
                        foreach (var stereotypedElement in package.FindChildElements(x => x.Name.StartsWith(previousName + ".")))
                        {
                            stereotypedElement.Name = stereotypedElement.Name.Replace(previousName + ".", Name + ".");
                        }
                    }

                    package.Save();
                }

                // The designer is saved once, after all of its package references have been
                // rewritten.
                designerConfig.Save();
            }
        }

        /// <summary>
        /// Updates the specified designer within the application.
        /// </summary>
        private void UpdateDesigner(string designerId, ApplicationDesignerPersistable designerConfig, string moduleId)
        {
            // Locates the registration the same way GetDesignerReference does, but gives a
            // descriptive exception instead of letting Single fail.
            var designerLocation = MetadataLocations
                .SingleOrDefault(x => (x.Id ?? x.Name) == designerId);

            if (designerLocation == null)
            {
                throw new Exception($"Cannot update designer registration [{designerId}] as it cannot be found.");
            }

            // The registration entry and the loaded designer are both updated, so the application
            // file and the designer file agree after saving.
            designerLocation.Name = designerConfig.Name;
            designerLocation.Icon = designerConfig.Icon;
            designerLocation.Order = designerConfig.Order;
            designerLocation.Module = moduleId;

            var currentDesignerConfig = GetDesigner(designerId);

            // A blank incoming Id never replaces the existing one.
            if (!string.IsNullOrWhiteSpace(designerConfig.Id))
            {
                currentDesignerConfig.Id = designerConfig.Id;
            }

            currentDesignerConfig.Name = designerConfig.Name;
            currentDesignerConfig.Icon = designerConfig.Icon;
            currentDesignerConfig.Order = designerConfig.Order;
            currentDesignerConfig.OutputConfiguration = designerConfig.OutputConfiguration;
            // References in the new config are added when their Id is new, and existing ones get
            // only their Name and Module refreshed. References absent from the new config are left
            // as they are.
            foreach (var designerReference in designerConfig.DesignerReferences)
            {
                var currentReference = currentDesignerConfig.DesignerReferences.SingleOrDefault(x => x.Id == designerReference.Id);
                if (currentReference == null)
                {
                    currentDesignerConfig.AddDesignerSettingsReference(designerReference);
                    continue;
                }
                currentReference.Name = designerReference.Name;
                currentReference.Module = designerReference.Module;
            }
        }

        /// <summary>
        /// Remove the specified designer from the specified application.
        /// </summary>
        /// <param name="designerId">The id of the designer.</param>
        private void UninstallDesigner(string designerId)
        {
            // Asking to remove a designer that is not registered throws.
            if (!HasDesigner(designerId))
            {
                throw new Exception("Metadata '" + designerId + "' does not exist in application and therefore cannot be removed.");
            }

            // Looks up the cache by the key passed in, then removes the entries stored under the
            // designer's Id and under its Name.
            if (_designersCache.TryGetValue(designerId, out var designer))
            {
                _designersCache.Remove(designer.Id);
                _designersCache.Remove(designer.Name);
            }
            // The entry is found by Id or Name, the same match HasDesigner uses.
            MetadataLocations.Remove(MetadataLocations.Single(x => (x.Id == designerId || x.Name == designerId)));
        }

        /// <summary>
        /// Brings the module's designers in line with the module: each one is added or updated,
        /// then any location tagged with this module whose Id is not in the module's installation
        /// set is removed.
        /// </summary>
        private void UpstallModuleDesigners(ModuleConfigurationPersistable module)
        {
            foreach (var designer in module.GetDesignersForInstallation())
            {
                if (!HasDesigner(designer.Id))
                {
                    AddDesigner(designer, module.Id);
                }
                else
                {
                    UpdateDesigner(designer.Id, designer, module.Id);
                }
            }

            foreach (var designerLocation in MetadataLocations
                .Where(x => x.Module == module.Id)
                .Where(x => module.GetDesignersForInstallation().All(d => d.Id != x.Id))
                .ToList())
            {
                UninstallDesigner(designerLocation.Id);
            }
        }

        /// <summary>
        /// Callback that wraps one unit of work with progress messages; the work runs only if the
        /// implementation invokes the action it is given.
        /// </summary>
        public delegate void TrackTask(string inProgressMessage, string onCompletedMessage, Action action);

        /// <summary>
        /// One module to install or update. A null PreviousVersionConfiguration means a fresh
        /// install, otherwise an update.
        /// </summary>
        public class UpstallModule
        {
            public UpstallModule(ModuleConfigurationPersistable configuration, ModuleConfigurationPersistable previousVersionConfiguration, ModuleInstallationSettings installationSettings)
            {
                Configuration = configuration;
                PreviousVersionConfiguration = previousVersionConfiguration;
                InstallationSettings = installationSettings;
            }

            public ModuleConfigurationPersistable Configuration { get; }
            public ModuleConfigurationPersistable PreviousVersionConfiguration { get; }
            public ModuleInstallationSettings InstallationSettings { get; }
        }

        /// <summary>
        /// Runs in three phases, each completed for all modules before the next begins: update the
        /// installed module list, then add or remove designers, then for every designer apply or
        /// remove the module's settings and update package references. Because phase three calls
        /// GetDesigners after phase two, designers added there are included.
        /// </summary>
        public void UpstallModules(IReadOnlyCollection<UpstallModule> modules, TrackTask trackTask)
        {
            trackTask("Updating installed module list", "Updated installed module list", () =>
            {
                foreach (var module in modules)
                {
                    // InstallModule throws if the module is already installed and UpdateModule
                    // throws if it is not, and modules processed earlier in the loop stay changed
                    // in memory.
                    if (module.PreviousVersionConfiguration == null)
                    {
                        InstallModule(module.Configuration, module.InstallationSettings);
                    }
                    else
                    {
                        UpdateModule(module.Configuration, module.InstallationSettings);
                    }
                }
            });

            trackTask("Installing / uninstalling designers", "Installed / uninstalled designers", () =>
            {
                foreach (var module in modules)
                {
                    // When InstallDesigners is false, the module's designers are removed rather
                    // than left in place.
                    if (module.InstallationSettings.InstallDesigners)
                    {
                        trackTask(
                            $"{module.Configuration.Id}: Installing",
                            $"{module.Configuration.Id}: Installed",
                            () => UpstallModuleDesigners(module.Configuration));

                    }
                    else
                    {
                        trackTask(
                            $"{module.Configuration.Id}: Uninstalling",
                            $"{module.Configuration.Id}: Uninstalled",
                            () => UninstallModuleDesigners(module.Configuration));
                    }
                }
            });

            trackTask("Installing / uninstalling designer settings and package references", "Installed / uninstalled designer settings and package references", () =>
            {
                foreach (var module in modules)
                {
                    trackTask(
                        $"{module.Configuration.Id}: Processing",
                        $"{module.Configuration.Id}",
                        () =>
                        {
                            // Every designer in the application is processed for every module, not
                            // only the designers the module provides.
                            foreach (var designer in GetDesigners())
                            {
                                trackTask(
                                    $"{designer.Name}: Processing",
                                    $"{designer.Name}",
                                    () =>
                                    {
                                        if (module.InstallationSettings.InstallDesigners)
                                        {
                                            trackTask("Installing settings",
                                                "Installed settings",
                                                () => designer.UpstallModuleDesignerSettings(
                                                    module: module.Configuration,
                                                    previousVersion: module.PreviousVersionConfiguration));

                                        }
                                        else
                                        {
                                            trackTask("Uninstalling settings",
                                                "Uninstalled settings",
                                                () => designer.UninstallModuleDesignerSettings(module: module.Configuration));
                                        }

                                        // Package references are updated whether or not designers
                                        // are installed for the module.
                                        trackTask("Updating package references",
                                            "Updated package references",
                                            () => designer.InstallModulePackages(module.Configuration));
                                    });
                            }
                        });
                }
            });

        }

        /// <summary>
        /// Removes only those of the module's designers that are currently registered, so calling
        /// it again does not throw.
        /// </summary>
        private void UninstallModuleDesigners(ModuleConfigurationPersistable module)
        {
            foreach (var designer in module.GetDesignersForInstallation())
            {
                if (HasDesigner(designer.Id))
                {
                    UninstallDesigner(designer.Id);
                }
            }
        }

        /// <summary>
        /// Removes the module's packages and designer settings from every designer, then its
        /// designers. The entry in the installed module list is removed separately by
        /// UninstallModule(string).
        /// </summary>
        public void UninstallModule(ModuleConfigurationPersistable module)
        {
            foreach (var designer in GetDesigners())
            {
                designer.UninstallModulePackages(module);
                designer.UninstallModuleDesignerSettings(module);
            }
            UninstallModuleDesigners(module);
        }

        public override void Delete()
        {
            // For a placeholder built by CreateForNotFound, the base delete is skipped.
            if (!FileNotFound)
            {
                base.Delete();
            }

            // If directory is empty then delete it too as might just be useless dangling files
            if (!Directory.EnumerateFiles(DirectoryPath, "*", SearchOption.AllDirectories).Any())
            {
                // Runs only when no file is left in any subfolder, so folders that hold only empty
                // subfolders are removed as well.
                Directory.Delete(DirectoryPath, recursive: true);
            }
        }

        /// <summary>
        /// Deletes the metadata folder, modules.config, .gitignore, the deviations log and the
        /// .mimedor folder. The application.config file itself is kept.
        /// </summary>
        public void DeleteMetadata()
        {
            var metadataFolderPath = Path.Combine(DirectoryPath, "Mimedor.Metadata");
            if (Directory.Exists(metadataFolderPath))
            {
                DeleteDirectory(metadataFolderPath);
            }

            var moduleConfigPath = Path.Combine(DirectoryPath, "modules.config");
            if (FileSystem.Exists(moduleConfigPath))
            {
                FileSystem.Delete(moduleConfigPath);
            }

            var gitIgnorePath = Path.Combine(DirectoryPath, ".gitignore");
            if (FileSystem.Exists(gitIgnorePath))
            {
                FileSystem.Delete(gitIgnorePath);
            }

            // The log name comes from the application file name, for example
            // Shop.application.deviations.log.xml.
            var changeLogPath = Path.Combine(DirectoryPath, Path.GetFileNameWithoutExtension(AbsolutePath) + ".deviations.log.xml");
            if (FileSystem.Exists(changeLogPath))
            {
                FileSystem.Delete(changeLogPath);
            }

            var mimedorFolderPath = Path.Combine(DirectoryPath, ".mimedor");
            if (Directory.Exists(mimedorFolderPath))
            {
                Directory.Delete(mimedorFolderPath, recursive: true);
            }
        }

        /// <summary>
        /// Registers a designer under the module and writes its file if none exists yet; an
        /// existing file on disk is kept unchanged.
        /// </summary>
        private void AddDesigner(ApplicationDesignerPersistable designer, string moduleId)
        {
            if (designer == null)
            {
                throw new ArgumentNullException(nameof(designer));
            }

            // Registration needs an Id, because the duplicate check and the file lookup below go
            // by Id.
            if (designer.Id == null)
            {
                throw new Exception($"Cannot add designer [{designer.Name}] without identifier. This is most likely due to a compatibility issue with this module.");
            }
            // The designer file goes to Mimedor.Metadata/<name>/<name>.designer.config, so a
            // designer named "Domain" lands in Mimedor.Metadata/Domain/Domain.designer.config.
            var designerRef = new ApplicationMetadataLocation(
                id: designer.Id,
                name: designer.Name,
                relativeLocation: Path.Combine("Mimedor.Metadata", designer.Name, $"{designer.Name}.designer.config"),
                order: designer.Order,
                icon: designer.Icon,
                module: moduleId);

            if (HasDesigner(designerRef.Id))
            {
                throw new Exception("Designer already exists: " + designerRef.Name);
            }

            designerRef.FullLocationPath = Path.Combine(DirectoryPath, designerRef.RelativeLocation);

            // The entry has to be added before GetDesignerFile is called, because that method
            // throws for ids that are not registered.
            MetadataLocations.Add(designerRef);

            if (!FileSystem.Exists(GetDesignerFile(designer.Id)))
            {
                designer.SaveCopy(GetDesignerFile(designer.Id), this, out _)
                    .Save();
            }
        }

        /// <summary>
        /// Upper-cases the first letter of each space-separated word and joins the words, removes
        /// -, ( ) and commas, and turns # into "Sharp". Example: "my app-name (c#)" gives
        /// "MyAppnamecSharp". An empty input or two spaces in a row yields an empty word, and
        /// Substring(0, 1) then throws.
        /// </summary>
        public static string ToCSharpIdentifier(string s)
        {
            return string.Concat(s.Split(' ').Select(x => x.Substring(0, 1).ToUpper() + x.Substring(1))).Replace("-", "").Replace("#", "Sharp").Replace("(", "").Replace(")", "").Replace(",", "");
        }

        #endregion

        /// <summary>
        /// Sets the values of the settings in the group whose Id matches. Settings missing from the
        /// dictionary keep their values and unknown keys are ignored; Single throws if no group, or
        /// more than one, has that id. Nothing is saved, but a settings-updated event is published.
        /// </summary>
        public void UpdateModuleSettingsValues(string id, IDictionary<string, string> settings)
        {
            var settingsGroup = ModuleSettingGroups.Single(x => x.Id == id);

            foreach (var setting in settingsGroup.Settings)
            {
                if (settings.TryGetValue(setting.Id, out var value))
                {
                    setting.Value = value;
                }
            }

            DomainPublisher.Instance.Publish(ModuleSettingsUpdatedEvent.Create(this, settingsGroup.Module));
        }

        /// <summary>
        /// Copies this application to a new path with a new id, copies its designers, packages and
        /// side files, then remaps references in the copy through copyMap. The settings, template,
        /// creation-settings and designer-location objects are assigned by reference, so the copy
        /// shares those list instances with this one in memory.
        /// </summary>
        public ApplicationPersistable SaveCopy(string absolutePath, string name, string relativeLocation, out IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            var copy = new ApplicationPersistable(absolutePath)
            {
                Id = Guid.NewGuid().ToString(),
                Name = name ?? Name,
                ModuleSettingGroups = ModuleSettingGroups,
                Icon = Icon,
                IconType = IconType,
                ApplicationTemplate = ApplicationTemplate,
                CreationSettings = CreationSettings,
                Description = Description,
                MetadataLocations = MetadataLocations,
                RelativeLocation = relativeLocation ?? RelativeLocation
            };
            // modules.config is read from this application's folder and written into the copy's
            // folder.
            InstalledModules.Load(Path.Combine(DirectoryPath, "modules.config"))
                .SaveIfChanged(Path.Combine(copy.DirectoryPath, "modules.config"));

            copyMap = new Dictionary<string, IIdentifiablePersistable>();
            foreach (var designer in GetDesigners())
            {
                // Each designer is written to the path registered in the copy, and the id maps of
                // all designers are merged. Dictionary.Add throws if two designers report the same
                // key.
                designer.SaveCopy(copy.GetDesignerFile(designer.Id), copy, out var designerMap);
                foreach (var item in designerMap)
                {
                    copyMap.Add(item.Key, item.Value);
                }
            }

            // Saved without change events, before the log and output files are copied.
            copy.SaveAllChanges(false);

            var outputLogPath = GetOutputLogPath();
            var copyOutputLogPath = copy.GetOutputLogPath();

            if (FileSystem.Exists(outputLogPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(copyOutputLogPath));
                File.Copy(outputLogPath, copyOutputLogPath, overwrite: true);
            }

            if (FileSystem.Exists(GetDeviationsLogPath()))
            {
                File.Copy(GetDeviationsLogPath(), copy.GetDeviationsLogPath(), overwrite: true);
            }

            if (Directory.Exists(GetPreviousOutputFolder()))
            {
                // The previous-output tree is copied recursively, keeping each file's path
                // relative to the folder.
                foreach (var file in Directory.GetFiles(GetPreviousOutputFolder(), "*.*", SearchOption.AllDirectories))
                {
                    var relative = Path.GetRelativePath(GetPreviousOutputFolder(), file);
                    var copyOutputFile = Path.Combine(copy.GetPreviousOutputFolder(), relative);
                    Directory.CreateDirectory(Path.GetDirectoryName(copyOutputFile));
                    File.Copy(file, copyOutputFile, overwrite: true);
                }
            }

            if (Directory.Exists(GetModuleConfigFolder()))
            {
                // Only files at the top of the module config folder are copied; subfolders are
                // not.
                foreach (var file in Directory.GetFiles(GetModuleConfigFolder(), "*.*", SearchOption.TopDirectoryOnly))
                {
                    var relative = Path.GetRelativePath(GetModuleConfigFolder(), file);
                    var copyOutputFile = Path.Combine(copy.GetModuleConfigFolder(), relative);
                    Directory.CreateDirectory(Path.GetDirectoryName(copyOutputFile));
                    File.Copy(file, copyOutputFile, overwrite: true);
                }
            }

            // Runs last, once all files exist in the copy, so packages, elements and logs there
            // can be remapped to the new ids and the old name can be swapped for the copy's.
            copy.ReplaceTargetIds(copyMap, Name);

            return copy;
        }

        /// <summary>
        /// For each package owned by this application: renames it by swapping nameToReplace for
        /// Name, points package references at their copies, renames prefixed elements when the
        /// designer provides output targets, remaps elements and associations, and saves. The
        /// output and deviations logs are then remapped when they exist.
        /// </summary>
        public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap, string nameToReplace)
        {
            foreach (var designer in GetDesigners())
            {
                foreach (var designerReference in designer.PackageReferences)
                {
                    var package = designerReference.TryLoadPackage();

                    if (package.ApplicationId != Id)
                    {
                        continue;
                    }

                    // Replace swaps every occurrence, not just the prefix: with nameToReplace
                    // "Shop" and Name "Shop2", "Shop.Domain" becomes "Shop2.Domain".
                    if (nameToReplace != null)
                    {
                        package.Name = package.Name.Replace(nameToReplace, Name);
                    }

                    designerReference.Name = package.Name;

                    foreach (var reference in package.References)
                    {
                        // References with no entry in copyMap keep their old id and path. Mapped
                        // entries are cast to PackageModelPersistable to read the new path.
                        if (copyMap.TryGetValue(reference.PackageId, out var newReference))
                        {
                            reference.PackageId = newReference.Id;
                            reference.AbsolutePath = ((PackageModelPersistable)newReference).AbsolutePath;
                        }
                    }

                    if (designer.ProvidesOutputTargets())
                    {
                        foreach (var stereotypedElement in package.FindChildElements(x => x.Name.StartsWith(nameToReplace + ".")))
                        {
                            stereotypedElement.Name = stereotypedElement.Name.Replace(nameToReplace + ".", Name + ".");
                        }
                    }


                    foreach (var element in package.ChildElements)
                    {
                        element.ReplaceTargetIds(copyMap);
                    }

                    foreach (var association in package.Associations)
                    {
                        association.ReplaceTargetIds(copyMap);
                    }

                    package.Save();
                }

                // Saved with publishChangedEvent false, so no change event is raised.
                designer.Save(false);
            }

            // The null-conditional calls skip a log that TryLoad does not return.
            OutputLogPersistable.TryLoad(AbsolutePath, skipCache: true, enrichFromLegacyFile: true)?.ReplaceTargetIds(copyMap);

            DeviationsLogPersistable.TryLoad(AbsolutePath)?.ReplaceTargetIds(copyMap);
        }

        public override string ToString()
        {
            return Name + " (" + AbsolutePath + ")";
        }

        /// <summary>
        /// RelativeLocation is resolved against the application folder and normalised, so "../src"
        /// under /repo/Shop gives /repo/src.
        /// </summary>
        public string GetOutputLocation()
        {
            return Path.GetFullPath(Path.Combine(DirectoryPath, RelativeLocation));
        }

        public string GetPreviousOutputFolder()
        {
            return GetPreviousOutputFolder(DirectoryPath);
        }

        public string GetOutputCachePath()
        {
            return GetOutputCachePath(DirectoryPath);
        }

        public string GetModuleConfigFolder()
        {
            return GetModuleConfigFolder(DirectoryPath);
        }

        /// <summary>
        /// Static overloads let a caller build these paths from a folder alone, without loading an
        /// application.
        /// </summary>
        public static string GetPreviousOutputFolder(string applicationConfigFolder)
        {
            return Path.Join(applicationConfigFolder, ".mimedor", "previous_output");
        }

        /// <summary>
        /// Unlike the two .mimedor paths, this folder sits directly in the application folder.
        /// </summary>
        public static string GetModuleConfigFolder(string applicationConfigFolder)
        {
            return Path.Combine(applicationConfigFolder, "Mimedor.Modules.Config");
        }

        public static string GetOutputCachePath(string applicationConfigFolder)
        {
            return Path.Join(applicationConfigFolder, ".mimedor", "output.cache");
        }

        /// <summary>
        /// The path rule belongs to OutputLogPersistable; only the application file path is passed
        /// in.
        /// </summary>
        public string GetOutputLogPath()
        {
            return OutputLogPersistable.GetPath(AbsolutePath);
        }

        /// <summary>
        /// Uses the same naming as SynchronizeUnderlyingFiles and DeleteMetadata: the application
        /// file name without its last extension, followed by .deviations.log.xml.
        /// </summary>
        public string GetDeviationsLogPath()
        {
            return Path.Combine(DirectoryPath, Path.GetFileNameWithoutExtension(AbsolutePath) + ".deviations.log.xml");
        }

        /// <summary>
        /// Starts from application.name and solution.name and adds each creation setting under its
        /// lowercased key. A key that matches one already present after lowercasing makes
        /// Dictionary.Add throw, and a null CreationSettings list fails in the foreach.
        /// </summary>
        public IDictionary<string, string> GetCreationSettings(SolutionPersistable solution)
        {
            var result = new Dictionary<string, string>
                {
                    { "application.name", Name },
                    { "solution.name", solution.Name }
                };

            foreach (var setting in CreationSettings)
            {
                result.Add(setting.Key.ToLower(), setting.Value);
            }

            return result;
        }

        /// <summary>
        /// Removes the listed settings from the groups they extend. Groups or settings that are not
        /// present are skipped, so removing the same extension twice does not throw.
        /// </summary>
        private void RemoveExtensions(List<SettingsGroupExtensionPersistable> toRemoveExtensions)
        {
            foreach (var removeExtension in toRemoveExtensions)
            {
                var settingsGroup = ModuleSettingGroups.SingleOrDefault(x => x.Id == removeExtension.ExtendGroupId);
                if (settingsGroup == null)
                {
                    continue;
                }

                foreach (var removeSetting in removeExtension.Settings)
                {
                    var setting = settingsGroup.Settings.SingleOrDefault(x => x.Id == removeSetting.Id);
                    if (setting == null)
                    {
                        continue;
                    }

                    settingsGroup.Settings.Remove(setting);
                }
            }
        }
    }
}
