/*
 * Stores one designer of an application as an XML "config" file, holding its package references
 * and its designer-settings references, and builds one merged settings object from those
 * references. Settings resolves each reference, following nested references, either through the
 * application's solution or through a DomainPublisher request. It merges the base definitions in a
 * first pass and applies extensions in a second pass. Packages are loaded lazily into a cached
 * list; package paths are made absolute on load and relative again on save. Module install,
 * upgrade and uninstall methods edit package references, designer references and template output
 * elements. Designer-reference changes are flagged in a static set so that the next Save publishes
 * one settings-changed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Events;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.BralaVo.Common.Types;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    /// <summary>
    /// Serialized with the "config" root element. Equality and hash code use only Id, so two
    /// instances loaded from different paths with the same Id compare equal.
    /// </summary>
    [XmlRoot("config")]
    public class ApplicationDesignerPersistable : PersistableBase<ApplicationDesignerPersistable>,
        IEquatable<ApplicationDesignerPersistable>,
        Mimedor.Persistence.IApplicationDesignerPersistable
    {
        public const string FileExtension = "designer.config";

        /// <summary>
        /// Shared by every instance in the process and keyed as "&lt;application
        /// id&gt;|&lt;designer id&gt;". A key is added when designer references change and removed
        /// after Save tries to publish, so a pending change is still seen by another instance with
        /// the same ids.
        /// </summary>
        private static HashSet<string> _designerSettingsChanged = new HashSet<string>();

        /// <summary>
        /// Deserializes a new instance from the file through XmlSerializationHelper. Application is
        /// not part of the XML, so callers must set it afterwards, as SaveCopy does.
        /// </summary>
        public static ApplicationDesignerPersistable Load(string filePath)
        {
            return XmlSerializationHelper.LoadFromFile<ApplicationDesignerPersistable>(filePath);
        }

        /// <summary>
        /// Not public, so XmlSerializer never writes or reads it. It must be assigned before any
        /// member that reads Application.Id, such as the change-tracking keys, Save's event,
        /// AddPackageReference or the template-output methods.
        /// </summary>
        protected internal ApplicationPersistable Application { get; set; }

        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("order")]
        public int Order { get; set; }

        private IconModelPersistable _icon;

        /// <summary>
        /// The getter stores the default icon the first time it runs, so an instance read without
        /// an icon element writes the default icon out on its next save.
        /// </summary>
        [XmlElement("icon")]
        public IconModelPersistable Icon
        {
            // Missing icons default to the Font Awesome "question-circle".
            get => _icon ??= new IconModelPersistable
            {
                Type = IconType.FontAwesome,
                Source = "question-circle"
            };
            set => _icon = value;
        }

        [XmlElement("loadStartPage")]
        public bool LoadStartPage { get; set; }

        [XmlElement("outputConfiguration")]
        public DesignerOutputConfiguration OutputConfiguration { get; set; }

        [XmlArray("designerReferences")]
        [XmlArrayItem("designerReference")]
        public List<DesignerSettingsReference> DesignerReferences { get; set; } = new List<DesignerSettingsReference>();

        [XmlArray("packageReferences")]
        [XmlArrayItem("packageReference")]
        public List<PackageReferenceModel> PackageReferences { get; set; } = new List<PackageReferenceModel>();

        /// <summary>
        /// Joins DirectoryPath with each stored relative path without normalizing it. For example,
        /// "/app/designer" with "../pkgs/a.pkg.config" yields "/app/designer/../pkgs/a.pkg.config",
        /// unlike Load, which applies GetFullPath.
        /// </summary>
        public IEnumerable<string> GetPackageReferencesPaths()
        {
            return PackageReferences.Select(x => Path.Combine(DirectoryPath, x.RelativePath));
        }

        /// <summary>
        /// Resolves references into settings objects and drops any that cannot be found. It then
        /// recurses on the DesignerReferences of the settings it did find, so a chain A→B→C yields
        /// A, B and C. Distinct removes settings reached along more than one path.
        /// </summary>
        private List<DesignerSettingsPersistable> GetSettingsFromReferences(
            IEnumerable<DesignerSettingsReference> references)
        {
            var result = new List<DesignerSettingsPersistable>();
            var designers = references.Select(x =>
                {
                    // With a solution attached, the module is looked up among the application's
                    // installed modules by case-insensitive id. SingleOrDefault throws if two
                    // installed modules share that id.
                    if (this.Application?.Solution != null)
                    {
                        var installedModule = Application.Modules.SingleOrDefault(m =>
                            m.ModuleId.Equals(x.Module, StringComparison.InvariantCultureIgnoreCase));
                        if (installedModule == null)
                        {
                            return null;
                        }
                        return ((SolutionPersistable)Application.Solution).GetModuleConfiguration(installedModule, false)?.GetDesignerSetting(x.Id);
                    }

                    // Without a solution, the installed module is requested through the domain
                    // publisher, and .Result blocks the calling thread until the request
                    // completes.
                    return DomainPublisher.Instance
                        .Request(
                            new GetInstalledModuleRequest(
                                Application.Id,
                                x.Module)).Result?.GetDesignerSetting(x.Id);
                })
                .Where(x => x != null)
                .ToList();

            result.AddRange(designers);

            // Only the settings found at this level supply the next level's references. Recursion
            // stops when a level contributes no nested references.
            var nestedDesignerReferences = designers.SelectMany(x => x.DesignerReferences).ToList();
            if (nestedDesignerReferences.Any())
            {
                result.AddRange(GetSettingsFromReferences(nestedDesignerReferences));
            }

            return result.Distinct().ToList();
        }

        /// <summary>
        /// Rebuilt from scratch on every read; nothing here caches it. Callers that read it several
        /// times, such as UpdateTemplateOutputs, re-resolve all references each time. Building
        /// throws when two references define the same package, element or association
        /// specialization type, or the same script id.
        /// </summary>
        [XmlIgnore]
        public DesignerSettingsPersistable Settings
        {
            get
            {
                var packageRegistry = default(Dictionary<string, MappableElementsPackagePersistable>);
                var pkgExtensionRegistry = default(Dictionary<string, List<MappableElementsPackageExtensionPersistable>>);

                var result = new DesignerSettingsPersistable();
                var settingsReferences = GetSettingsFromReferences(DesignerReferences).Distinct().ToList();
                // First pass: gather the base definitions from every reference. Package, element
                // and association settings must be unique by SpecializationTypeId and scripts by
                // Id. Suggestion settings are appended without any check.
                foreach (var settingsReference in settingsReferences)
                {
                    foreach (var packageSettings in settingsReference.PackageSettings)
                    {
                        if (result.PackageSettings.Any(x => x.SpecializationTypeId == packageSettings.SpecializationTypeId))
                        {
                            throw new Exception(
                                $"Could not add designer settings [{settingsReference.Name}]. Package Settings for [{packageSettings.SpecializationType} ({packageSettings.SpecializationTypeId})] already exists. From extension [{settingsReference.AbsolutePath}]");
                        }

                        result.PackageSettings.Add(packageSettings);
                    }

                    foreach (var newElementSettings in settingsReference.ElementSettings)
                    {
                        if (result.ElementSettings.Any(x => x.SpecializationTypeId == newElementSettings.SpecializationTypeId))
                        {
                            throw new Exception(
                                $"Could not add designer settings [{settingsReference.Name}]. Element Setting with SpecializationType [{newElementSettings.SpecializationType} ({newElementSettings.SpecializationTypeId})] already exists");
                        }

                        result.ElementSettings.Add(newElementSettings);
                    }

                    foreach (var associationSetting in settingsReference.AssociationSettings)
                    {
                        if (result.AssociationSettings.Any(x => x.SpecializationTypeId == associationSetting.SpecializationTypeId))
                        {
                            throw new Exception(
                                $"Could not add designer settings [{settingsReference.Name}]. Association Setting with SpecializationType [{associationSetting.SpecializationType} ({associationSetting.SpecializationTypeId})] already exists");
                        }

                        result.AssociationSettings.Add(associationSetting);
                    }

                    foreach (var suggestionSetting in settingsReference.SuggestionSettings)
                    {
                        result.SuggestionSettings.Add(suggestionSetting);
                    }

                    foreach (var script in settingsReference.Scripts)
                    {
                        if (result.Scripts.Any(x => x.Id == script.Id))
                        {
                            throw new Exception(
                                $"Could not add designer settings [{settingsReference.Name}]. Script [{script.Name} ({script.Id})] has already been added.");
                        }

                        result.Scripts.Add(script);
                    }
                }

                // Second pass, run only after every base definition is present, so an extension
                // applies whether its target was defined by an earlier or a later reference.
                // Extensions whose target type is absent are skipped.
                foreach (var settingsReference in settingsReferences)
                {
                    foreach (var packageExtension in settingsReference.PackageExtensions)
                    {
                        var packageSettings = result.PackageSettings.SingleOrDefault(x =>
                            x.SpecializationTypeId == packageExtension.SpecializationTypeId);

                        if (packageSettings == null)
                        {
                            continue;
                        }

                        foreach (var contextMenuOption in packageExtension.ContextMenuOptions)
                        {
                            // A missing or non-numeric Order appends the option. A numeric Order
                            // is clamped to [0, Count]: with 3 existing options, "10" inserts at
                            // 3, "-2" at 0 and "1" at 1.
                            if (!int.TryParse(contextMenuOption.Order, out var order))
                            {
                                order = packageSettings.ContextMenuOptions.Count;
                            }

                            packageSettings.ContextMenuOptions.Insert(
                                Math.Max(Math.Min(order, packageSettings.ContextMenuOptions.Count), 0),
                                contextMenuOption);
                        }

                        // A null TypeOrder is treated as empty. An entry that equals one already
                        // on the package settings throws instead of being added twice.
                        foreach (var type in packageExtension.TypeOrder ?? new List<TypeOrderPersistable>())
                        {
                            if (packageSettings.TypeOrder.Any(x => x.Equals(type)))
                            {
                                throw new Exception(
                                    $"Could not add designer settings [{settingsReference.Name}]. PackageSettings [{packageSettings.SpecializationType}] already has a TypeOrder option with SpecializationType [{type}].");
                            }

                            packageSettings.AddType(type);
                        }

                        foreach (var macro in packageExtension.Macros)
                        {
                            packageSettings.Macros.Add(macro);
                        }

                        foreach (var settings in packageExtension.ChildElementExtensions)
                        {
                            packageSettings.ChildElementExtensions.Add(settings);
                        }
                    }

                    // Element extensions for types with no element settings are ignored. Failures
                    // inside AdjustFromExtension are rethrown with the reference name and path,
                    // keeping the original as the inner exception.
                    foreach (var elementExtension in settingsReference.ElementExtensions)
                    {
                        var elementSettings = result.GetElementSettings(elementExtension.SpecializationTypeId);
                        if (elementSettings != null)
                        {
                            try
                            {
                                elementSettings.AdjustFromExtension(elementExtension);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(
                                    $"Could not add designer settings [{settingsReference.Name}] from extension [{settingsReference.AbsolutePath}]. See inner exception for details.",
                                    ex);
                            }
                        }
                    }

                    // The error message lists the extensions of this reference that come before
                    // the failing one. With extensions [A, B, C], a failure in C reports "A, B",
                    // computed by taking IndexOf(C) items from the start.
                    foreach (var associationExtension in settingsReference.AssociationExtensions)
                    {
                        try
                        {
                            var associationSetting = result.GetAssociationSettings(associationExtension.SpecializationTypeId);
                            if (associationSetting == null)
                            {
                                continue;
                            }

                            foreach (var macro in associationExtension.Macros)
                            {
                                associationSetting.Macros.Add(macro);
                            }

                            if (associationExtension.SourceEndExtension != null)
                            {
                                associationSetting.SourceEnd.AdjustFromExtension(
                                    associationExtension.SourceEndExtension);
                            }

                            if (associationExtension.TargetEndExtension != null)
                            {
                                associationSetting.TargetEnd.AdjustFromExtension(
                                    associationExtension.TargetEndExtension);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(
                                $"Failed to apply association extension: {associationExtension.Name}.{Environment.NewLine}Previously applied association extensions: {string.Join(", ", settingsReference.AssociationExtensions.Take(settingsReference.AssociationExtensions.IndexOf(associationExtension)))}",
                                ex);
                        }
                    }

                    // Mapping settings, mappable element packages and their extensions are
                    // collected without duplicate checks. They are resolved further down, once
                    // every reference has contributed.
                    foreach (var mappingSetting in settingsReference.MappingSettings)
                    {
                        result.MappingSettings.Add(mappingSetting);
                    }

                    foreach (var pkg in settingsReference.MappableElementPackages)
                    {
                        result.MappableElementPackages.Add(pkg);
                    }

                    foreach (var pkgExtension in settingsReference.MappableElementPackageExtensions)
                    {
                        result.MappableElementPackageExtensions.Add(pkgExtension);
                    }
                }

                // Runs after all extensions so that child extensions see fully adjusted settings.
                // It iterates over a copy, so changes to result.ElementSettings during the loop do
                // not break the enumeration.
                foreach (var elementSetting in result.ElementSettings.ToList())
                {
                    elementSetting.ApplyChildExtensions(result);
                }

                foreach (var packageSettings in result.PackageSettings)
                {
                    packageSettings.ApplyChildExtensions(result);
                }

                // ToDictionary throws if two mappable element packages share an Id. Package
                // extensions are grouped by the package they extend, so several extensions can
                // target one package.
                packageRegistry = result.MappableElementPackages
                    .ToDictionary(x => x.Id, x => x);

                pkgExtensionRegistry = result.MappableElementPackageExtensions
                    .GroupBy(x => x.ExtendPackageId)
                    .ToDictionary(x => x.Key, x => x.ToList());

                // For each extended package, the elements resolved from the package and from all
                // its extensions are flattened through ChildSettings and StaticMappableSettings.
                // Each mappable element extension then adjusts every flattened setting whose Id
                // appears among its TargetSettings type ids.
                foreach (var pkg in result.MappableElementPackages)
                {
                    if (!pkgExtensionRegistry.TryGetValue(pkg.Id, out var extensions))
                    {
                        continue;
                    }

                    var mappableElementSettings = CollectionsHelper.GetAllInHierarchy(
                            pkg.ResolveMappableElements(packageRegistry)
                                .Concat(extensions.SelectMany(x => x.ResolveMappableElements(packageRegistry)))
                                .ToList(),
                            x => x.ChildSettings.Concat(x.StaticMappableSettings).ToList())
                        .ToList();

                    foreach (var ext in extensions)
                    {
                        foreach (var mappableSetting in ext.MappableElementExtensions)
                        {
                            var settings = mappableElementSettings.FindAll(x => mappableSetting.TargetSettings.Any(t => t.TypeId == x.Id));
                            foreach (var finalSetting in settings)
                            {
                                finalSetting.AdjustFromExtension(mappableSetting);
                            }
                        }
                    }
                }

                // Mappings are resolved last, against the registries and after the mappable
                // element adjustments above, so they pick up the adjusted settings.
                foreach (var mapping in result.MappingSettings)
                {
                    mapping.SourceSettings = mapping.ResolveSourceMappableElements(packageRegistry, pkgExtensionRegistry);
                    mapping.TargetSettings = mapping.ResolveTargetMappableElements(packageRegistry, pkgExtensionRegistry);
                }

                return result;
            }
        }

        /// <summary>
        /// Needs Application to be set, since the key combines the application id and this
        /// designer's Id.
        /// </summary>
        private void MarkDesignerSettingsChanged()
        {
            _designerSettingsChanged.Add(Application.Id + "|" + Id);
        }

        private void UnmarkDesignerSettingsChanged()
        {
            _designerSettingsChanged.Remove(Application.Id + "|" + Id);
        }

        private bool DesignerSettingsChanges => _designerSettingsChanged.Contains(Application.Id + "|" + Id);

        private IList<PackageModelPersistable> _packages;

        /// <summary>
        /// The first call fills the cache, and later calls return it regardless of their arguments.
        /// For example, GetPackages() followed by GetPackages(includeExternal: true) returns the
        /// same list.
        /// </summary>
        public IList<PackageModelPersistable> GetPackages(bool includeExternal = false, bool packageFileOnly = false)
        {
            return _packages ??= LoadPackages(includeExternal, packageFileOnly);
        }

        public PackageModelPersistable GetPackage(string packageId)
        {
            // Single throws when no loaded package, or more than one, has this id.
            return GetPackages().Single(x => x.Id == packageId);
        }

        /// <summary>
        /// Saves the <see cref="ApplicationDesignerPersistable"/> to disk.
        /// </summary>
        public void Save()
        {
            // Publishes the settings-changed event if designer references changed since the last
            // publish.
            Save(true);
        }

        /// <summary>
        /// Saves the <see cref="ApplicationDesignerPersistable"/> to disk.
        /// </summary>
        public void Save(bool publishChangedEvent)
        {
            // Sorted by Name and then Module so the written file has a stable order however
            // references were added.
            DesignerReferences = DesignerReferences
                .OrderBy(x => x.Name)
                .ThenBy(x => x.Module)
                .ToList();

            foreach (var packageReference in PackageReferences)
            {
                // always update relative path just before saving:
                packageReference.RelativePath = Path.GetRelativePath(DirectoryPath, packageReference.AbsolutePath);
            }

            // The base class decides whether anything changed and writes the file.
            SaveIfChanged();

            // The event carries a freshly built Settings, so a merge conflict between references
            // surfaces here and is only logged. The finally block clears the flag even on failure,
            // so the event is not retried on the next Save.
            if (publishChangedEvent && DesignerSettingsChanges)
            {
                try
                {
                    DomainPublisher.Instance.Publish(new ApplicationDesignerSettingsChangedEvent(Application.Id, Id, this.Settings));
                }
                catch (Exception ex)
                {
                    Log.Warning("Could not notify open designers of settings changes an exception occurred, you may need to close and re-open the tab. The exception thrown was: " + Environment.NewLine + Environment.NewLine + $"{ex}");
                }
                finally
                {
                    UnmarkDesignerSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Turns this instance into a copy at the given path: AbsolutePath is reassigned first, so
        /// DirectoryPath below refers to the new location. Copied packages report their old-to-new
        /// identifier pairs in copiedPackagesMap. The designer is then saved without an event and
        /// read back as a new instance.
        /// </summary>
        public ApplicationDesignerPersistable SaveCopy(string path, ApplicationPersistable application, out IDictionary<string, IIdentifiablePersistable> copiedPackagesMap)
        {
            copiedPackagesMap = new Dictionary<string, IIdentifiablePersistable>();

            AbsolutePath = path;
            foreach (var packageReference in PackageReferences)
            {
                var package = packageReference.TryLoadPackage(default);
                // Because && binds tighter than ||, a package is skipped when it belongs to
                // another application, or when it has no application id and its reference is
                // external. Packages owned by this application, or unowned and not external, are
                // copied.
                if (package.ApplicationId != null && package.ApplicationId != Application.Id ||
                    package.ApplicationId == null && packageReference.IsExternal)
                {
                    continue;
                }

                // Each package is copied to the same relative path under the new designer
                // directory, keeping the layout. Dictionary.Add throws if two packages report the
                // same key.
                var copiedPackage = package.SaveCopy(Path.Combine(DirectoryPath, packageReference.RelativePath), application.Id, out var packageCopiedPackagesMap);
                foreach (var kvp in packageCopiedPackagesMap)
                {
                    copiedPackagesMap.Add(kvp.Key, kvp.Value);
                }

                packageReference.PackageId = copiedPackage.Id;
                packageReference.AbsolutePath = copiedPackage.AbsolutePath;
            }

            // Replaced before saving so that the copy's event key and any later lookups use the
            // target application.
            Application = application;

            // Save also recomputes each RelativePath from the new DirectoryPath and the copied
            // packages' absolute paths.
            Save(false);

            // Application is not serialized, so the reloaded copy needs it assigned again.
            var copiedDesigner = Load(path);
            copiedDesigner.Application = application;

            return copiedDesigner;
        }

        /// <inheritdoc cref="PersistableBase{T}"/>
        public override void Load()
        {
            // After the base load, relative paths are resolved against the designer directory and
            // normalized. For example, "/app/designer" with "../pkgs/a.pkg.config" becomes
            // "/app/pkgs/a.pkg.config".
            base.Load();

            foreach (var packageReference in PackageReferences)
            {
                packageReference.AbsolutePath = Path.GetFullPath(Path.Combine(DirectoryPath, packageReference.RelativePath));
            }
        }

        /// <summary>
        /// Loads the packages.
        /// </summary>
        private IList<PackageModelPersistable> LoadPackages(bool includeExternal = false, bool packageFileOnly = false)
        {
            // Absolute paths are refreshed only for the selected references, which are
            // non-external unless includeExternal is true. The load below reads every reference.
            foreach (var packageReference in PackageReferences.Where(x => includeExternal || !x.IsExternal).ToList())
            {
                // ensure this is always updated on load, simplifies a lot of things:
                packageReference.AbsolutePath = Path.GetFullPath(Path.Combine(DirectoryPath, packageReference.RelativePath));
            }
            // Assigns the cache directly, so a call through the interface's LoadPackages replaces
            // whatever GetPackages had cached.
            _packages = PackageReferences.Select(x => PackageModelPersistable.Load(Path.Combine(DirectoryPath, x.RelativePath), packageFileOnly)).ToList();
            // Each loaded package gets a back-reference to this designer.
            foreach (var package in _packages)
            {
                package.Designer = this;
            }
            return _packages;
        }

        /// <summary>
        /// Makes every package owned by this designer reference each package the module installs,
        /// except itself. Packages with a DesignerId for another designer are left alone.
        /// References that already exist are not duplicated and only raise an update event.
        /// </summary>
        internal void InstallModulePackages(ModuleConfigurationPersistable module)
        {
            var packagesToAdd = module.GetPackagesForInstallation(this).ToList();

            foreach (var rootPackage in GetPackages())
            {
                if (rootPackage.DesignerId != null && rootPackage.DesignerId != Id)
                {
                    continue;
                }

                // First add necessary package references to those who already do:
                foreach (var packageToAdd in packagesToAdd.Where(x => x.Id != rootPackage.Id))
                {
                    var existing = rootPackage.References.FirstOrDefault(x => x.PackageId == packageToAdd.Id);
                    if (existing == null)
                    {
                        rootPackage.AddReference(PackageReferenceModel.Create(packageToAdd, true, module.Id));
                    }
                    else
                    {
                        rootPackage.DomainEvents.Add(new PackageReferenceUpdatedEvent(rootPackage, existing));
                    }
                }
                // Cleanup extraneous automatic refs
                foreach (var unnecessaryPackageModelReference in rootPackage.References.Where(x =>
                    x.Module == module.Id &&
                    !x.AddedByUser &&
                    packagesToAdd.All(p => p.Id != x.PackageId)).ToList())
                {
                    // The candidates were copied with ToList before this loop, so removing from
                    // rootPackage.References does not disturb enumeration. References the user
                    // added, or that came from another module, are kept.
                    rootPackage.RemoveReference(unnecessaryPackageModelReference);
                }
            }
        }

        /// <summary>
        /// Matches references by package Name rather than Id and removes them whether or not the
        /// user added them. Only the first matching reference in each package is removed, and the
        /// module's own package is not touched.
        /// </summary>
        public void UninstallModulePackages(ModuleConfigurationPersistable module)
        {
            foreach (var packageFromModule in module.GetPackagesForInstallation(this))
            {
                // Removing references to packages from the module
                foreach (var applicationPackage in GetPackages().Where(x => x.Id != packageFromModule.Id))
                {
                    var packageReference = applicationPackage.References.FirstOrDefault(x => x.Name == packageFromModule.Name);
                    if (packageReference != null)
                    {
                        applicationPackage.RemoveReference(packageReference);
                    }
                }
            }
        }

        /// <summary>
        /// Without a path, the package is placed at
        /// "&lt;DirectoryPath&gt;/&lt;Name&gt;/&lt;Name&gt;.pkg.config"; for Name "Domain" that is
        /// ".../Domain/Domain.pkg.config". If packages are not loaded yet, the next GetPackages
        /// reads it from the new reference instead of the cache.
        /// </summary>
        public void AddPackageReference(PackageModelPersistable package, bool isExternal = false, string sourceModule = null)
        {
            package.AbsolutePath ??= Path.Combine(DirectoryPath, package.Name,
                $"{package.Name}.pkg.config");
            _packages?.Add(package);
            package.NamingConvention = Application.MetadataNamingConvention;
            PackageReferences.Add(PackageReferenceModel.Create(package, isExternal, sourceModule));
        }

        /// <summary>
        /// Ids must be unique among references. Adding one flags the designer so the next
        /// Save(true) publishes the rebuilt settings.
        /// </summary>
        public void AddDesignerSettingsReference(DesignerSettingsReference designerReference)
        {
            if (DesignerReferences.Any(x => x.Id == designerReference.Id))
            {
                throw new Exception($"Designer Settings [{designerReference.Name}] could not be added: Already exists.");
            }

            DesignerReferences.Add(designerReference);
            MarkDesignerSettingsChanged();
        }

        /// <summary>
        /// List.Remove uses the reference's equality. The change flag is set even when nothing was
        /// removed.
        /// </summary>
        public void RemoveDesignerSettings(DesignerSettingsReference designerReference)
        {
            DesignerReferences.Remove(designerReference);
            MarkDesignerSettingsChanged();
        }

        /// <summary>
        /// Creates template output elements for the module's templates that have a target role,
        /// under matching role elements. Templates with no matching role are placed unassigned in a
        /// default package. Outputs of this module that no longer match a template are deleted.
        /// OutputConfiguration must be set, as ProvidesOutputTargets reports, and SingleOrDefault
        /// throws if several element settings match.
        /// </summary>
        public void UpdateTemplateOutputs(ModuleConfigurationPersistable module)
        {
            if (module.Templates.All(x => string.IsNullOrWhiteSpace(x.TargetRole)))
            {
                return;
            }

            var templateOutputSettings = this.Settings.ElementSettings
                .SingleOrDefault(x => OutputConfiguration.TemplateOutputTypeId != null
                    ? x.SpecializationTypeId == OutputConfiguration.TemplateOutputTypeId
                    : x.SpecializationType == "Template Output");
            if (templateOutputSettings == null)
            {
                throw new Exception($"Template Output Setting could not be found for designer [{Name}].");
            }

            var roleSettings = this.Settings.ElementSettings
                .SingleOrDefault(x => OutputConfiguration.RoleTypeId != null
                    ? x.SpecializationTypeId == OutputConfiguration.RoleTypeId
                    : x.SpecializationType == "Role");
            if (roleSettings == null)
            {
                throw new Exception($"Role Setting could not be found for designer [{Name}].");
            }

            // With no packages at all there is nowhere to put outputs, so the method logs a
            // warning and returns without notifying.
            var allPackages = GetPackages().OrderBy(x => x.Name).ToArray();
            if (allPackages.Length == 0)
            {
                Log.Warning($"Module [{module.Id}.{module.Version}] template outputs could not be installed " +
                            $"because a package has not been created in the [{Name}] designer. " +
                            $"Please create a package, then reinstall this module.");
                return;
            }

            // Packages of the configured package type are preferred, in load order. Only when none
            // match are all packages used, sorted by name. packages[0] then becomes the default
            // package for unassigned outputs.
            var packages = (GetPackages().Where(x => x.SpecializationTypeId == OutputConfiguration.PackageTypeId).ToArray() switch
            {
                { Length: > 0 } p => p,
                _ => allPackages,
            });

            // Unassigned outputs previously created for this module are deleted first. One whose
            // template still has no role is re-added below under the same name rather than
            // recreated.
            var existingTemplateOutputs = packages
                .SelectMany(package => package.GetElementsOfType(templateOutputSettings.SpecializationTypeId).Where(x => x.ExternalReference == module.Id && x.GetMetadata("status") == "unassigned"))
                .ToList();
            foreach (var unassignedTemplate in existingTemplateOutputs)
            {
                unassignedTemplate.Delete();
            }

            var defaultPackage = packages[0];

            // Existing outputs are keyed by element Name, which is compared with template.Id, so a
            // template that already has an output in any chosen package is skipped. Each role
            // element maps to the package that holds it.
            var existingTemplates = packages.SelectMany(x => x.GetElementsOfType(templateOutputSettings.SpecializationTypeId)).GroupBy(x => x.Name).ToDictionary(g => g.Key, x => x.ToArray());
            var roleLookup = packages.SelectMany(x => x.GetElementsOfType(roleSettings.SpecializationTypeId), (package, element) => new { Package = package, Element = element })
                .ToDictionary(x => x.Element, x => x.Package);

            foreach (var template in module.Templates.Where(x => !string.IsNullOrWhiteSpace(x.TargetRole)))
            {
                if (existingTemplates.ContainsKey(template.Id))
                {
                    continue;
                }

                // The template's own target roles are tried first, then a role named "Default".
                var roleName = TryGetBestSuitedRole(roleLookup.Keys, template) ?? TryGetDefaultRole(roleLookup.Keys);
                if (roleName == null)
                {
                    var unassignedTemplate = existingTemplateOutputs.SingleOrDefault(x => x.Name == template.Id);
                    if (unassignedTemplate == null)
                    {
                        unassignedTemplate = ElementPersistable.Create(
                            specializationType: templateOutputSettings.SpecializationType,
                            specializationTypeId: templateOutputSettings.SpecializationTypeId,
                            name: template.Id,
                            parentId: defaultPackage.Id);
                        unassignedTemplate.ExternalReference = module.Id;
                        unassignedTemplate.AddMetadata("status", "unassigned");
                    }

                    defaultPackage.AddElement(unassignedTemplate);
                    DomainPublisher.Instance.Publish(new UnassignedTemplateCreatedEvent(Application.Id, template, this)).Wait();
                    continue;
                }

                // One output is created per distinct parent folder of the matching role elements.
                // Two "Api" roles in folders F1 and F2 give two outputs, while two in F1 give one.
                foreach (var existingRole in roleLookup.Keys.Where(x => x.Name == roleName)
                             .GroupBy(x => x.ParentFolderId)
                             .Select(x => x.First()).ToArray())
                {
                    var existingPackage = roleLookup[existingRole];

                    // The role's containing folder, or the package itself when that folder id is
                    // not found.
                    var parent = existingPackage.GetElementById(existingRole.ParentFolderId)
                        ?? existingPackage;

                    // LocationInProject is split on both slash kinds with empty segments dropped,
                    // so "src/Api\Models" gives src, Api, Models. Each segment reuses a child
                    // folder with a case-insensitive name match or creates one, and the next
                    // segment is nested under it. Without folder settings, the output goes
                    // directly under the role's folder.
                    if (AllowCreateSubFolders(existingRole) && !string.IsNullOrWhiteSpace(template.LocationInProject))
                    {
                        var folderSettings = this.Settings.ElementSettings
                            .SingleOrDefault(x => OutputConfiguration.FolderTypeId != null
                                ? x.SpecializationTypeId == OutputConfiguration.FolderTypeId
                                : x.SpecializationType == "Folder");

                        if (folderSettings != null)
                        {
                            var pathSegment = template.LocationInProject.Split(['/', '\\'], StringSplitOptions.RemoveEmptyEntries);

                            for (var i = 0; i < pathSegment.Length; i++)
                            {
                                var folder = pathSegment[i];
                                var folderElement = existingPackage
                                    .GetChildElementsOf(parent.Id).FirstOrDefault(x => x.SpecializationTypeId == folderSettings.SpecializationTypeId && string.Equals(x.Name, folder, StringComparison.OrdinalIgnoreCase));
                                if (folderElement == null)
                                {
                                    folderElement = ElementPersistable.Create(folderSettings.SpecializationType, folderSettings.SpecializationTypeId, folder, parent.Id);
                                    existingPackage.AddElement(folderElement);
                                }

                                parent = folderElement;
                            }
                        }
                    }

                    var templateElement = ElementPersistable.Create(
                        specializationType: templateOutputSettings.SpecializationType,
                        specializationTypeId: templateOutputSettings.SpecializationTypeId,
                        name: template.Id,
                        parentId: parent?.Id ?? existingRole.ParentFolderId);
                    
                    templateElement.ExternalReference = module.Id;
                    templateElement.AddMetadata("status", "assigned");

                    // Outputs saved as their own file are added at package level but still carry
                    // the folder as parentId. Otherwise they are added as a child of the folder
                    // element.
                    if (templateOutputSettings.SaveAsOwnFile || parent == null)
                    {
                        existingPackage.AddElement(templateElement);
                    }
                    else
                    {
                        parent.AddElement(templateElement);
                    }
                }
            }

            // Uses the snapshot taken before this run, so only outputs that existed beforehand and
            // whose name matches no current template of the module are deleted.
            foreach (var template in existingTemplates.SelectMany(x => x.Value).Where(x => x.ExternalReference == module.Id && module.Templates.All(t => t.Id != x.Name)))
            {
                template.Delete();
            }

            NotifyTemplateOutputsUpdated(templateOutputSettings.SpecializationTypeId);
        }
        
        /// <summary>
        /// Deletes this module's template outputs from a single package: the first of the
        /// configured package type, or else the first package. The missing-setting exception is
        /// raised before the empty-package check.
        /// </summary>
        public void RemoveTemplateOutputs(ModuleConfigurationPersistable module)
        {
            var templateOutputSettings = this.Settings.ElementSettings
                .SingleOrDefault(x => OutputConfiguration.TemplateOutputTypeId != null
                    ? x.SpecializationTypeId == OutputConfiguration.TemplateOutputTypeId
                    : x.SpecializationType == "Template Output");
            if (templateOutputSettings == null)
            {
                throw new Exception($"Template Output setting could not be found for designer [{Name}].");
            }
            var package = GetPackages().FirstOrDefault(x => x.SpecializationTypeId == OutputConfiguration.PackageTypeId) ?? GetPackages().FirstOrDefault();

            if (package == null)
            {
                return;
            }

            foreach (var element in package.GetElementsOfType(templateOutputSettings.SpecializationTypeId).Where(x => x.ExternalReference == module.Id).ToList())
            {
                element.Delete();
            }

            NotifyTemplateOutputsUpdated(templateOutputSettings.SpecializationTypeId);
        }

        /// <summary>
        /// Gathers unassigned outputs across all packages and blocks until the publish completes,
        /// so handlers run before the caller continues.
        /// </summary>
        private void NotifyTemplateOutputsUpdated(string templateOutputTypeId)
        {
            var unassignedTemplateOutputs = GetPackages()
                .SelectMany(package => package.GetElementsOfType(templateOutputTypeId)
                    .Where(x => x.GetMetadata("status") == "unassigned")
                    .ToList()).ToList();
            DomainPublisher.Instance.Publish(new TemplateOutputsUpdatedEvent(Application.Id, this, unassignedTemplateOutputs)).Wait();
        }

        /// <summary>
        /// A missing "allow-create-subfolders" value or "true" allows subfolders; any other value,
        /// such as "false", disallows them.
        /// </summary>
        private static bool AllowCreateSubFolders(ElementPersistable existingRole)
        {
            return (existingRole.GetMetadata("allow-create-subfolders") is null or "true");
        }

        /// <summary>
        /// Tries each target role in order, first by exact name and then by the longest role name
        /// that is a dot-separated prefix. For "Api.Controllers" with roles "Api" and
        /// "Api.Controllers.V1", there is no exact match, "Api" qualifies as a prefix, and "Api" is
        /// returned.
        /// </summary>
        private static string TryGetBestSuitedRole(IReadOnlyCollection<ElementPersistable> existingRoles, ModuleTemplate template)
        {
            var targetRoles = template.GetTargetRoles();

            foreach (var targetRole in targetRoles)
            {
                var match = existingRoles.FirstOrDefault(x => targetRole.Equals(x.Name)) ??
                            existingRoles.Where(x => targetRole.StartsWith(x.Name + ".")).OrderByDescending(x => x.Name.Length).FirstOrDefault();
                if (match != null)
                {
                    return match.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same exact-or-prefix rule with the single candidate "Default".
        /// </summary>
        private static string TryGetDefaultRole(IReadOnlyCollection<ElementPersistable> existingRoles)
        {
            string[] defaultRoles = ["Default"];

            foreach (var targetRole in defaultRoles)
            {
                var match = existingRoles.FirstOrDefault(x => targetRole.Equals(x.Name)) ??
                            existingRoles.Where(x => targetRole.StartsWith(x.Name + ".")).OrderByDescending(x => x.Name.Length).FirstOrDefault();
                if (match != null)
                {
                    return match.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// UpdateTemplateOutputs and RemoveTemplateOutputs read OutputConfiguration's ids, so this
        /// tells callers whether the designer can host template outputs.
        /// </summary>
        public bool ProvidesOutputTargets()
        {
            return OutputConfiguration != null;
        }

        /// <summary>
        /// Adds the module's new designer references and refreshes the Name and Module of existing
        /// ones, flagging a change either way. A reference is removed only when this module owns
        /// it, the new version lacks it and the previous version listed it. With previousVersion
        /// null, nothing is removed.
        /// </summary>
        internal void UpstallModuleDesignerSettings(ModuleConfigurationPersistable module, ModuleConfigurationPersistable previousVersion)
        {
            var designerSettingsReferences = module.GetDesignerSettingsReferences(this);
            foreach (var designerReference in designerSettingsReferences)
            {
                var existingSettingsReference = DesignerReferences.SingleOrDefault(x => x.Id == designerReference.Id);
                if (existingSettingsReference == null)
                {
                    AddDesignerSettingsReference(designerReference);
                }
                else
                {
                    existingSettingsReference.Name = designerReference.Name;
                    existingSettingsReference.Module = designerReference.Module;
                    MarkDesignerSettingsChanged();
                }
            }

            var previousDesignerSettingsReferences = previousVersion?.GetDesignerSettingsReferences(this);

            foreach (var settingReference in DesignerReferences
                .Where(x => x.Module == module.Id &&
                    !designerSettingsReferences.Contains(x) &&
                    (previousDesignerSettingsReferences?.Contains(x) ?? false)).ToList())
            {
                RemoveDesignerSettings(settingReference);
            }
        }

        /// <summary>
        /// The matching references are copied with ToList because RemoveDesignerSettings edits
        /// DesignerReferences during the loop.
        /// </summary>
        internal void UninstallModuleDesignerSettings(ModuleConfigurationPersistable module)
        {
            foreach (var settings in module.GetDesignerSettingsForInstallation(this))
            {
                foreach (var reference in DesignerReferences.Where(x => x.Id == settings.Id).ToList())
                {
                    RemoveDesignerSettings(reference);
                }
            }
        }

        public bool Equals(ApplicationDesignerPersistable other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Id == other.Id;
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
            // Exact type comparison, so an instance of a derived type never equals a base instance
            // with the same Id.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ApplicationDesignerPersistable) obj);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals: a null Id hashes to 0, and otherwise to the Id's hash.
            if (Id is null)
            {
                return 0;
            }
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Name + " (" + AbsolutePath + ")";
        }

        /// <summary>
        /// These explicit members forward the shared interface to the typed members of this class.
        /// </summary>
        Mimedor.Persistence.IApplicationPersistable Mimedor.Persistence.IApplicationDesignerPersistable.Application => this.Application;

        Mimedor.Persistence.IIconModelPersistable Mimedor.Persistence.IApplicationDesignerPersistable.Icon => this.Icon;

        IEnumerable<Mimedor.Persistence.IPackageReferenceModelPersistable> Mimedor.Persistence.IApplicationDesignerPersistable.PackageReferences => this.PackageReferences;

        IEnumerable<Mimedor.Persistence.IPackageModelPersistable> Mimedor.Persistence.IApplicationDesignerPersistable.GetPackages(bool includeExternal, bool packageFileOnly) => this.GetPackages(includeExternal, packageFileOnly);

        Mimedor.Persistence.IPackageModelPersistable Mimedor.Persistence.IApplicationDesignerPersistable.GetPackage(string packageId) => this.GetPackage(packageId);

        /// <summary>
        /// Copies using the current Application and discards the map of copied package identifiers.
        /// </summary>
        public Mimedor.Persistence.IApplicationDesignerPersistable SaveCopy(string path) => this.SaveCopy(path, Application, out _);

        IEnumerable<Mimedor.Persistence.IPackageModelPersistable> Mimedor.Persistence.IApplicationDesignerPersistable.LoadPackages(bool includeExternal, bool packageFileOnly) => this.LoadPackages(includeExternal, packageFileOnly);

        /// <summary>
        /// Filled on the first GetElementSettings or GetAssociationSettings call and not reset by
        /// any member here. Those two methods keep answering from that first build even after
        /// designer references change, while Settings rebuilds on every read.
        /// </summary>
        private DesignerSettingsPersistable _settingsCache;

        public Mimedor.Persistence.IElementSettings GetElementSettings(string specializationTypeId) => (_settingsCache ??= this.Settings)
            .GetElementSettings(specializationTypeId);

        public Mimedor.Persistence.IAssociationSettings GetAssociationSettings(string specializationTypeId) => (_settingsCache ??= this.Settings)
            .GetAssociationSettings(specializationTypeId);
    }
}
