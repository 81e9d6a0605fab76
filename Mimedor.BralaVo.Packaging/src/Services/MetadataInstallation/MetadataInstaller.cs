/*
 * Reads metadata installation settings from a zip archive, a folder or a single file and merges
 * them into the packages of an application's designers. Every entry point turns its input into
 * pairs of file name and text and passes them to Install. Install substitutes field values,
 * deserializes each text into a MetadataInstallationSetting and pairs it with the designer whose
 * id it targets. For each setting, packages are matched to existing ones or created, handled so
 * that referenced packages come first, and then filled through PopulateIdMap, UpdateReferences,
 * UpdateChildElements, UpdateAssociations and UpdateMetadata. One IdMap per Install call
 * translates settings ids into application ids, and the Map overloads copy settings objects into
 * persistable ones through it. Matched items are not rewritten; only unmatched ones are added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Mappings;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Packaging.Services.Common;
using Mimedor.Utils;
using Newtonsoft.Json;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;
using Logging = Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Packaging.Services.MetadataInstallation
{
    /// <summary>
    /// Serves both the packaging IMetadataInstaller and Mimedor.Metadata.IMetadataInstaller through
    /// the same set of public methods.
    /// </summary>
    public class MetadataInstaller : IMetadataInstaller, Mimedor.Metadata.IMetadataInstaller
    {
        /// <summary>
        /// The only field, read solely by AddDefaultPackageReferences to list the modules installed
        /// in the application.
        /// </summary>
        private readonly IModulePersistenceManager _modulePersistenceManager;

        public MetadataInstaller(IModulePersistenceManager modulePersistenceManager)
        {
            _modulePersistenceManager = modulePersistenceManager;
        }

        /// <summary>
        /// Installs settings packed in a zip given as bytes. Only entries whose path starts with
        /// "content/" (any case, including deeper folders) and ends in .installation.settings or
        /// .installation.config are used. The prefix is cut from the name, so
        /// "content/a.installation.config" appears as "a.installation.config" in logs and errors.
        /// </summary>
        public async Task InstallFromArchive(
            ApplicationPersistable application,
            byte[] zipArchive,
            IDictionary<string, string> fieldDictionary,
            Func<string, Task> logInfo)
        {
            using var stream = new MemoryStream(zipArchive);
            // The archive owns the stream (leaveOpen is false), and both stay open until Install
            // has returned.
            using var archive = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: false);

            // Deferred query: entries are extracted as text only when Install enumerates them, so
            // that must happen before the archive is disposed at the end of this method.
            var packageSettings = archive.Entries
                .Where(entry => entry.FullName.StartsWith("content/", StringComparison.InvariantCultureIgnoreCase)
                                && (entry.FullName.EndsWith(".installation.settings", StringComparison.InvariantCultureIgnoreCase)
                                    || entry.FullName.EndsWith(".installation.config", StringComparison.InvariantCultureIgnoreCase)))
                .Select(entry => ( FileName: entry.FullName.Substring("content/".Length), Settings: Common.Utils.ExtractText(entry) ));

            await Install(application, packageSettings, fieldDictionary, logInfo);
        }
        
        public async Task InstallFromFolder(
            ApplicationPersistable application,
            string folder,
            IDictionary<string, string> fieldDictionary,
            Func<string, Task> logInfo)
        {
            // A missing folder is not an error: the call returns without reading or changing
            // anything.
            if (!Directory.Exists(folder))
            {
                return;
            }

            // Only files directly in the folder are read, not subfolders; ToArray reads every
            // matching file now, before any of them is installed.
            var packageSettings = Directory.EnumerateFiles(folder)
                .Where(fileName => fileName.EndsWith(".installation.settings", StringComparison.InvariantCultureIgnoreCase)
                                   || fileName.EndsWith(".installation.config", StringComparison.InvariantCultureIgnoreCase))
                .Select(fileName => ( FileName: fileName, Settings: File.ReadAllText(fileName) ))
                .ToArray();

            await Install(application, packageSettings, fieldDictionary, logInfo);
        }

        /// <summary>
        /// Loads the application from its file before delegating, so the load happens even when the
        /// folder turns out not to exist.
        /// </summary>
        public Task InstallFromFolder(
            string applicationFilePath,
            string folder,
            IDictionary<string, string> fieldDictionary,
            Func<string, Task> logInfo)
        {
            var application = ApplicationPersistable.Load(applicationFilePath);
            return InstallFromFolder(application, folder, fieldDictionary, logInfo);
        }

        /// <summary>
        /// Installs exactly one settings file and uses its path as the file name; unlike the folder
        /// and archive paths, no extension check is made.
        /// </summary>
        public Task InstallFromFile(
            string applicationFilePath,
            string metadataFilePath,
            IDictionary<string, string> fieldDictionary,
            Func<string, Task> logInfo)
        {
            var application = ApplicationPersistable.Load(applicationFilePath);
            var sources = new[] { (FileName: metadataFilePath, Settings: File.ReadAllText(metadataFilePath)) };
            return Install(application, sources, fieldDictionary, logInfo);
        }

        /// <summary>
        /// Setting texts are first turned into tuples of file, setting, designer and default
        /// packages, the IdMap is built over all of them, and then each setting is applied in
        /// source order. Every package it touches is saved, and finally its designer.
        /// </summary>
        private async Task Install(
            ApplicationPersistable application,
            IEnumerable<(string FileName, string Settings)> sources,
            IDictionary<string, string> fieldDictionary,
            Func<string, Task> logInfo)
        {
            // Shared by every source in this call, so whatever ApplySubstitution records in it for
            // one file is visible when the next file is substituted.
            var guidDictionary = new Dictionary<string, Guid>();

            var metadata = sources
                .Select(source =>
                {
                    var fileName = source.FileName;
                    // Substitution runs on the raw text before XML parsing; the label names the
                    // file for messages.
                    var settings = Common.Utils.ApplySubstitution(source.Settings, $"File contents: '{fileName}'", fieldDictionary, guidDictionary);
                    var metadata = XmlSerializationHelper.LoadFromString<MetadataInstallationSetting>(settings, fileName);
                    // SingleOrDefault throws if two designers share the target id; no match yields
                    // null.
                    var designer = application.GetDesigners().SingleOrDefault(x => x.Id == metadata.TargetDesignerId);

                    if (designer == null)
                    {
                        // A setting aimed at a designer the application lacks becomes an all-null
                        // tuple, which the Where below drops, so such a file is skipped without a
                        // log line.
                        return default;
                    }

                    // Only packages of the designer that also appear in its PackageReferences are
                    // candidates for matching by GetExistingPackage.
                    var packagesToReferenceByDefault = designer.GetPackages()
                        .Where(x => designer.PackageReferences.Any(y => y.PackageId == x.Id))
                        .ToArray();

                    return (fileName, metadata, designer, packagesToReferenceByDefault);
                })
                .Where(x => x.fileName != null || x.metadata != null || x.designer != null || x.packagesToReferenceByDefault != null)
                .ToArray();
            // Built from the application id and every setting in this call, so ids can be resolved
            // across files and packages; its ApplicationId is what the Map overloads write into
            // solution identifiers and mappings.
            var idMap = new IdMap(application.Id, metadata);

            foreach (var (sourceFile, setting, designer, packagesToReferenceByDefault) in metadata)
            {
                await logInfo($"Installing settings for {sourceFile}.");

                var addedPackages = new Dictionary<MetadataInstallationPackage, PackageModelPersistable>();
                // Working list of packages still to install; each is removed once it is finished.
                var unhandled = setting.Package.ToList();

                // Before anything is created, each package that already exists has its settings id
                // pointed at the existing id. This lets references resolve to it even when the
                // referencing package is handled first, as can happen with cycles.
                foreach (var package in unhandled)
                {
                    var existingPackage = GetExistingPackage(package, packagesToReferenceByDefault);

                    if (existingPackage != null)
                    {
                        idMap.ReplaceEntry(IdMapType.Package, package.Id, existingPackage.Id);
                    }
                }

                while (unhandled.Count > 0)
                {
                    // Picks a package none of whose references point at another unhandled package,
                    // so dependencies are installed first. Example: A references B and B
                    // references nothing; with [A, B] unhandled, B goes first, then A. If every
                    // package waits on another, as in a cycle A↔B, the one with the fewest
                    // references to unhandled packages is taken. OrderBy keeps list order on ties,
                    // so with A↔B, A goes first.
                    var packageSettings = unhandled.FirstOrDefault(p => p.References.All(r => unhandled.All(u => u.Id != r.PackageId)))
                                                        ?? unhandled.OrderBy(p => p.References.Count(r => unhandled.Any(u => u.Id == r.PackageId))).First();

                    // Same test as the first choice above; it is true only when the fallback
                    // supplied the package.
                    if (!unhandled.Any(p => p.References.All(r => unhandled.All(u => u.Id != r.PackageId))))
                    {
                        await logInfo($"    Detected circular package references. Proceeding with fallback selection: {packageSettings.Name} ({packageSettings.Id}).");
                    }

                    var package = GetExistingPackage(packageSettings, packagesToReferenceByDefault);

                    // A new package takes the id the IdMap gives its settings id and records that
                    // settings id as its external reference, which is what GetExistingPackage
                    // matches on in a later install.
                    if (package == null)
                    {
                        package = PackageModelPersistable.CreateEmpty(packageSettings.TypeId, packageSettings.Type, application.Id, designer.Id, idMap.GetOrCreateId(IdMapType.Package, packageSettings.Id), packageSettings.Name);
                        package.ExternalReference = packageSettings.Id;
                        package.Stereotypes = packageSettings.Stereotypes ?? [];
                        // The reference is added now and moved to the end of the designer's list
                        // once all packages of this setting are done.
                        designer.AddPackageReference(package, false, null);
                        package.Save(false, application.MetadataNamingConvention);
                        // Tracks packages created by this setting, keyed by their settings object,
                        // for that reordering step.
                        addedPackages.Add(packageSettings, package);

                        // Only new packages receive module default references; existing ones keep
                        // their references as they are.
                        AddDefaultPackageReferences(application, designer, package);
                        await logInfo($"    Created [{package.SpecializationType}] package: {package.Name}.");
                    }

                    // Throws if two classes of the package share an external reference. It is
                    // built before any element is added, so elements created during this pass are
                    // not in it.
                    var existingByExternalReference = package.Classes
                        .Where(x => !string.IsNullOrWhiteSpace(x.ExternalReference))
                        .ToDictionary(x => x.ExternalReference, x => x);

                    // Must run before the update steps. It fixes the target id of every element
                    // and every new association end, so type references and mappings that point at
                    // elements later in the file, or inside association ends, already resolve.
                    // Mapping path lookups throw otherwise.
                    PopulateIdMap(idMap, package, packageSettings.Elements, packageSettings.Associations);
                    await UpdateReferences(packageSettings.References, package, idMap, logInfo);
                    await UpdateChildElements(packageSettings.Elements, element => package.AddElement(element), package, package.Id, existingByExternalReference, idMap, logInfo);
                    await UpdateAssociations(packageSettings.Associations, package.Associations, idMap, logInfo);
                    await UpdateMetadata(packageSettings.Metadata, package, logInfo);
                    
                    package.Save();

                    // Removing it shrinks the dependency test, so packages that referenced this
                    // one become eligible in the next round.
                    unhandled.Remove(packageSettings);
                }

                // Moves each newly created package's reference to the end of the designer's list,
                // in the order the packages appear in the setting rather than the order they were
                // installed. Single expects exactly one reference per package id.
                foreach (var installationPackage in setting.Package)
                {
                    if (!addedPackages.TryGetValue(installationPackage, out var addedPackage))
                    {
                        continue;
                    }

                    var matchingReference = designer.PackageReferences.Single(x => x.PackageId == addedPackage.Id);
                    designer.PackageReferences.Remove(matchingReference);
                    designer.PackageReferences.Add(matchingReference);
                }
                
                // Saved once per setting, after all of its packages have been saved.
                designer.Save();

                await logInfo("Installing settings completed.");
            }
        }

        /// <summary>
        /// Adds a reference for each settings reference whose resolved package id the package does
        /// not already reference. A null list means nothing to add.
        /// </summary>
        private static async Task UpdateReferences(
            List<MetadataInstallationPackageReference> toInstall,
            PackageModelPersistable package,
            IdMap idMap,
            Func<string, Task> logInfo)
        {
            if (toInstall == null)
            {
                return;
            }

            // Snapshot of the package's references taken before the loop; references added below
            // are not put into it.
            var existingReferences = new HashSet<string>(package.References.Select(x => x.PackageId));

            foreach (var settingsReference in toInstall)
            {
                // A package id with no IdMap entry is used unchanged.
                if (!idMap.TryGetId(IdMapType.Package, settingsReference.PackageId, out var referencedPackageId))
                {
                    referencedPackageId = settingsReference.PackageId;
                }

                // AbsolutePath resolves the settings RelativePath against the package's own
                // directory.
                if (!existingReferences.Contains(referencedPackageId))
                {
                    package.AddReference(new PackageReferenceModel
                    {
                        PackageId = referencedPackageId,
                        Name = settingsReference.Include,
                        IsExternal = settingsReference.IsExternal,
                        RelativePath = settingsReference.RelativePath,
                        AbsolutePath = Path.GetFullPath(Path.Join(package.DirectoryPath, settingsReference.RelativePath))
                    });
                    await logInfo($"    Created package reference to: {settingsReference.Include} ({referencedPackageId}).");
                }
            }
        }

        /// <summary>
        /// Adds settings entries whose key the package lacks; an existing key keeps its current
        /// value and is never overwritten. A null list means nothing to add.
        /// </summary>
        private static async Task UpdateMetadata(
            List<GenericMetadataPersistable> toInstall,
            PackageModelPersistable package,
            Func<string, Task> logInfo)
        {
            if (toInstall == null)
            {
                return;
            }

            // Keys are compared with the default ordinal comparer, so "Name" and "name" count as
            // different entries.
            var existing = new HashSet<string>(package.Metadata.Select(x => x.Key));

            foreach (var metadataEntry in toInstall)
            {
                if (!existing.Contains(metadataEntry.Key))
                {
                    package.Metadata.Add(new GenericMetadataPersistable
                    {
                        Key = metadataEntry.Key,
                        Value = metadataEntry.Value
                    });
                    await logInfo($"    Added package metadata entry: [{metadataEntry.Key}] = \"{metadataEntry.Value}\".");
                }
            }
        }

        /// <summary>
        /// Appends a reference for each package that any installed module lists in its index for
        /// this designer, then sorts all references by name. An index entry applies when one of its
        /// targets matches the designer's id or name, or is the wildcard "*". Each such reference
        /// is external, tagged with the module id, and points at the entry's location inside the
        /// module's directory.
        /// </summary>
        private void AddDefaultPackageReferences(ApplicationPersistable application, ApplicationDesignerPersistable designer, PackageModelPersistable package)
        {
            var moduleReferences = _modulePersistenceManager.GetInstalledModules(application, false)
                .SelectMany(module => module.IndexEntries
                    .Where(indexEntry => indexEntry.Type == ModuleIndexEntryType.Package && indexEntry.Targets
                        .Any(target => target.Id == designer.Id || target.Name == designer.Name || target.Name == "*"))
                    .Select(indexEntry => new PackageReferenceModel
                    {
                        PackageId = indexEntry.Id,
                        Name = indexEntry.Name,
                        IsExternal = true,
                        Module = module.Id,
                        AbsolutePath = Path.Combine(module.DirectoryPath, indexEntry.Location),
                    }));

            package.References = package.References
                .Concat(moduleReferences)
                .OrderBy(x => x.Name)
                .ToList();
        }

        /// <summary>
        /// Fills the IdMap for one package before anything is written: first its elements, matched
        /// or new, then the ends of associations the package does not yet have, found by external
        /// reference. Associations already present are skipped.
        /// </summary>
        private static void PopulateIdMap(
            IdMap idMap,
            PackageModelPersistable package,
            IEnumerable<MetadataInstallationElement> sourceChildren,
            MetadataInstallationAssociation[] associationsToInstall)
        {
            // Throws if two classes share an external reference; it has the same shape as the
            // dictionary built in Install, built again here.
            var externalIdToElement = package.Classes
                .Where(x => !string.IsNullOrWhiteSpace(x.ExternalReference))
                .ToDictionary(x => x.ExternalReference, x => x);

            PopulateElementIdMap(idMap, package, sourceChildren, package.Id, externalIdToElement);

            var externalIdToAssociation = package.Associations
                .Where(x => !string.IsNullOrWhiteSpace(x.ExternalReference))
                .ToDictionary(x => x.ExternalReference, x => x);

            foreach (var settingsAssociation in associationsToInstall)
            {
                // For a new association, both end ids and the ids of elements inside each end are
                // registered; the end's settings id serves as the parent id when looking for
                // existing children.
                if (!externalIdToAssociation.ContainsKey(settingsAssociation.Id))
                {
                    idMap.GetOrCreateId(IdMapType.AssociationEnd, settingsAssociation.SourceEnd.Id);
                    idMap.GetOrCreateId(IdMapType.AssociationEnd, settingsAssociation.TargetEnd.Id);
                    PopulateElementIdMap(idMap, package, settingsAssociation.SourceEnd.ChildElements, settingsAssociation.SourceEnd.Id, externalIdToElement);
                    PopulateElementIdMap(idMap, package, settingsAssociation.TargetEnd.ChildElements, settingsAssociation.TargetEnd.Id, externalIdToElement);
                }
            }
        }

        /// <summary>
        /// Walks the settings tree depth first. A matched element maps its settings id to the
        /// existing id through ReplaceEntry; an unmatched one gets an id from GetOrCreateId.
        /// </summary>
        private static void PopulateElementIdMap(
            IdMap idMap,
            PackageModelPersistable package,
            IEnumerable<MetadataInstallationElement> sourceChildren,
            string targetId,
            Dictionary<string, ElementPersistable> existingElementsByExternalReference)
        {
            foreach (var sourceChild in sourceChildren)
            {
                var targetChild = FindExisting(sourceChild, package.GetChildElementsOf(targetId), existingElementsByExternalReference);

                // Only elements with no existing match get a fresh id; a matched one maps to the
                // existing id. Children are still walked, because a matched parent can hold new children.
                if (targetChild == null)
                {
                    idMap.GetOrCreateId(IdMapType.Element, sourceChild.Id);
                }
                else if (!string.IsNullOrWhiteSpace(sourceChild.Id))
                {
                    idMap.ReplaceEntry(IdMapType.Element, sourceChild.Id, targetChild.Id);
                }

                // Children are looked up under the existing element's id when there is a match,
                // and otherwise under the id GetOrCreateId gives for the settings id.
                PopulateElementIdMap(idMap, package, sourceChild.ChildElements, targetChild?.Id ?? idMap.GetOrCreateId(IdMapType.Element, sourceChild.Id), existingElementsByExternalReference);
            }
        }

        /// <summary>
        /// Creates settings elements that have no match under targetId and recurses into the
        /// children of every element, matched or new. The callback adds to the right parent: the
        /// package at the top level and the parent element below it. Matched elements themselves
        /// are not changed.
        /// </summary>
        private static async Task UpdateChildElements(
            IEnumerable<MetadataInstallationElement> sourceChildren,
            Action<ElementPersistable> addToTarget,
            PackageModelPersistable package,
            string targetId,
            IReadOnlyDictionary<string, ElementPersistable> existingByExternalReference,
            IdMap idMap,
            Func<string, Task> logInfo)
        {
            foreach (var sourceChild in sourceChildren)
            {
                var targetChild = FindExisting(sourceChild, package.GetChildElementsOf(targetId), existingByExternalReference);

                if (targetChild == null)
                {
                    targetChild = Map(sourceChild, targetId, idMap);
                    // A new element goes after its siblings, and its order is computed before it
                    // is added. Example: siblings with orders 0, 2 and 5 give 6. No siblings gives
                    // 1 through DefaultIfEmpty(0). If Max yields null, Order stays null.
                    targetChild.Order = package.GetChildElementsOf(targetId).Select(x => x.Order).DefaultIfEmpty(0).Max() is { } value ? value + 1 : null;
                    await logInfo($"    Created [{sourceChild.Type}] element: {sourceChild.Name}.");
                    addToTarget(targetChild);
                }

                // The recursion uses the created or matched element as parent, so new children are
                // also added under an existing element.
                await UpdateChildElements(sourceChild.ChildElements,
                    element => targetChild.AddElement(element),
                    package, targetChild.Id, existingByExternalReference, idMap, logInfo);
            }
        }

        /// <summary>
        /// Builds a new element from settings. Its id comes from the IdMap under the same settings
        /// id PopulateIdMap used, and its external reference is that settings id so later installs
        /// match it. Type references, mappings, stereotypes and the diagram are rewritten through
        /// the IdMap.
        /// </summary>
        private static ElementPersistable Map(MetadataInstallationElement sourceChild, string parentId, IdMap idMap)
        {
            var element = ElementPersistable.Create(sourceChild.Type, sourceChild.TypeId, sourceChild.Name, parentId);
            element.Id = idMap.GetOrCreateId(IdMapType.Element, sourceChild.Id);
            element.ExternalReference = sourceChild.Id;
            element.Stereotypes = sourceChild.Stereotypes.Select(stereotype => UpdateStereotype(idMap, stereotype)).ToList();
            element.TypeReference = Map(sourceChild.TypeReference, idMap);
            // Generic type parameters get fresh ids on every install, and only their names come
            // from settings; a null list stays null.
            element.GenericTypes = sourceChild.GenericTypes?.Select(name => new GenericType
            {
                Id = IdMap.NewId(),
                Name = name
            }).ToList();
            element.IsMapped = sourceChild.IsMapped;
            element.Mapping = Map(sourceChild.Mapping, idMap);
            element.Mappings = Map(sourceChild.Mappings, idMap);
            element.Metadata = sourceChild.Metadata;
            element.IsAbstract = sourceChild.IsAbstract;
            element.Comment = sourceChild.Comment;
            element.Display = sourceChild.Display;
            element.Value = sourceChild.Value;
            element.Diagram = Map(sourceChild.Diagram, idMap);
            return element;
        }
        
        /// <summary>
        /// Copies element-to-element mappings, rewriting element ids in their source and target
        /// identifiers and in every mapped end path.
        /// </summary>
        private static List<ElementToElementMappingPersistable> Map(List<ElementToElementMappingPersistable> source, IdMap idMap)
        {
            return source.Select(x => new ElementToElementMappingPersistable()
            {
                TypeId = x.TypeId,
                Type = x.Type,
                Target = Map(x.Target, idMap),
                Source = Map(x.Source, idMap),
                MappedEnds = x.MappedEnds.Select(e => Map(e, idMap)).ToList()
            }).ToList();
        }

        /// <summary>
        /// Keeps the mapping expression as written; only ids inside the source and target paths are
        /// remapped.
        /// </summary>
        private static ElementToElementMappedEndPersistable Map(ElementToElementMappedEndPersistable source, IdMap idMap)
        {
            return new ElementToElementMappedEndPersistable()
            {
                MappingExpression = source.MappingExpression,
                Sources = source.Sources.Select(x => Map(x, idMap)).ToList(),
                TargetPath = source.TargetPath.Select(x => Map(x, idMap)).ToList()
            };
        }

        /// <summary>
        /// Keeps the expression identifier and mapping type; only the path ids are remapped.
        /// </summary>
        private static ElementToElementMappedEndSourcePersistable Map(ElementToElementMappedEndSourcePersistable source, IdMap idMap)
        {
            return new ElementToElementMappedEndSourcePersistable()
            {
                ExpressionIdentifier = source.ExpressionIdentifier,
                MappingTypeId = source.MappingTypeId,
                MappingType = source.MappingType,
                Path = source.Path.Select(x => Map(x, idMap)).ToList()
            };
        }

        /// <summary>
        /// A path id is tried as an element first, then as an association end; an id found in
        /// neither map is kept as written.
        /// </summary>
        private static MappedPathTargetPersistable Map(MappedPathTargetPersistable source, IdMap idMap)
        {
            return new MappedPathTargetPersistable()
            {
                SpecializationId = source.SpecializationId,
                Specialization = source.Specialization,
                Name = source.Name,
                Id = idMap.TryGetId(IdMapType.Element, source.Id, out var newId) ||
                     idMap.TryGetId(IdMapType.AssociationEnd, source.Id, out newId)
                    ? newId
                    : source.Id,
                TypeReference = Map(source.TypeReference, idMap),
                Type = source.Type,
            };
        }
        
        /// <summary>
        /// Null stays null. The type id is remapped when the element map knows it and is kept
        /// otherwise; generic type arguments are remapped recursively.
        /// </summary>
        private static TypeReferencePersistable Map(TypeReferencePersistable source, IdMap idMap)
        {
            if (source == null)
            {
                return null;
            }

            return TypeReferencePersistable.Create(
                idMap.TryGetId(IdMapType.Element, source.TypeId, out var newId) ? newId : source.TypeId,
                source.IsNavigable,
                source.IsNullable,
                source.IsCollection,
                source.IsCollection,
                stereotypes: source.Stereotypes.ToList(),
                genericTypeParameters: source.GenericTypeParameters.Select(x => Map(x, idMap)).ToList());
        }

        /// <summary>
        /// The element id is remapped and the designer id kept. The application id becomes the
        /// target application's id whenever the source has one, and is null otherwise.
        /// </summary>
        private static ElementSolutionIdentifierPersistable Map(ElementSolutionIdentifierPersistable source, IdMap idMap)
        {
            if (source == null)
            {
                return null;
            }

            return new ElementSolutionIdentifierPersistable()
            {
                ApplicationId = !string.IsNullOrWhiteSpace(source.ApplicationId) ? idMap.ApplicationId : null,
                DesignerId = source.DesignerId,
                ElementId = idMap.TryGetId(IdMapType.Element, source.ElementId, out var newId) ? newId : source.ElementId,
                Location = source.Location
            };
        }

        /// <summary>
        /// Copies a stereotype field by field; only property values holding JSON arrays of ids are
        /// rewritten, through UpdateProperty.
        /// </summary>
        private static StereotypePersistable UpdateStereotype(IdMap idMap, StereotypePersistable stereotype)
        {
            return new StereotypePersistable()
            {
                AddedByDefault = stereotype.AddedByDefault,
                Comment = stereotype.Comment,
                DefinitionId = stereotype.DefinitionId,
                DefinitionPackageId = stereotype.DefinitionPackageId,
                DefinitionPackageName = stereotype.DefinitionPackageName,
                Name = stereotype.Name,
                Properties = stereotype.Properties
                    .Select(property => UpdateProperty(idMap, property))
                    .ToList()
            };
        }

        /// <summary>
        /// A value shaped like a JSON string array has every entry that is a known element id
        /// replaced. Example: ["a","b"] with a mapped to x and b unknown becomes ["x","b"].
        /// Re-serializing drops spacing, so "[ \"a\" ]" comes back as ["a"] even when nothing maps.
        /// Any other value, or one that fails to parse as a string array, is kept unchanged.
        /// </summary>
        private static StereotypePropertyPersistable UpdateProperty(IdMap idMap, StereotypePropertyPersistable property)
        {
            var value = property.Value;
            if (value != null && value.StartsWith("[") && value.EndsWith("]") && TryParseJson<string[]>(value, out var array))
            {
                array = array.Select(id => idMap.TryGetId(IdMapType.Element, id, out var updatedId) ? updatedId : id).ToArray();
                value = JsonConvert.SerializeObject(array);
            }

            return new StereotypePropertyPersistable()
            {
                DefinitionId = property.DefinitionId,
                Name = property.Name,
                Value = value,
                IsActive = property.IsActive,
            };
        }

        /// <summary>
        /// Parses JSON without throwing: the error handler marks each error handled and records
        /// failure. The return value says whether deserialization hit any error, and the caller
        /// here uses result only when it is true.
        /// </summary>
        private static bool TryParseJson<T>(string @string, out T result)
        {
            bool success = true;
            var settings = new JsonSerializerSettings
            {
                Error = (_, args) =>
                {
                    success = false;
                    args.ErrorContext.Handled = true;
                },
            };
            result = JsonConvert.DeserializeObject<T>(@string, settings);
            return success;
        }

        /// <summary>
        /// The diagram's target id is tried as a package id, then as an element id, and kept as
        /// written if neither map has it; only TargetPackageId is carried over.
        /// </summary>
        private static DiagramPersistable Map(MetadataInstallationDiagram source, IdMap idMap)
        {
            if (source == null)
            {
                return null;
            }

            return new DiagramPersistable()
            {
                TargetPackageId = idMap.TryGetId(IdMapType.Package, source.TargetPackageId, out var newId)
                    ? newId : (idMap.TryGetId(IdMapType.Element, source.TargetPackageId, out newId)
                        ? newId
                        : source.TargetPackageId)
            };
        }

        /// <summary>
        /// Copies a basic mapping: metadata and settings ids are kept, the application id becomes
        /// the target application's id when present, and each path step is remapped strictly.
        /// </summary>
        private static BasicMappingModelPersistable Map(MetadataInstallationMapping source, IdMap idMap)
        {
            if (source == null)
            {
                return null;
            }

            return new BasicMappingModelPersistable()
            {
                ApplicationId = !string.IsNullOrWhiteSpace(source.ApplicationId) ? idMap.ApplicationId : null,
                MetadataId = source.MetadataId,
                MappingSettingsId = source.MappingSettingsId,
                AutoSyncTypeReference = source.AutoSyncTypeReference,
                Path = source.Path.Select(path => Map(path, idMap)).ToList()
            };
        }

        /// <summary>
        /// Unlike the element-to-element path copy, a missing id is an error here. Element steps
        /// must be in the element map and association steps in the association-end map, which is
        /// why PopulateIdMap runs before the update steps. Any other type throws
        /// NotSupportedException.
        /// </summary>
        private static MappedPathTargetPersistable Map(MetadataInstallationMappingPathTarget source, IdMap idMap)
        {
            switch (source.Type)
            {
                case "element":
                    if (!idMap.TryGetId(IdMapType.Element, source.Id, out var newElementId))
                    {
                        throw new Exception($"idMap does not contain an entry for type {IdMapType.Element} with id '{source.Id}'");
                    }
                    return new MappedPathTargetPersistable()
                    {
                        Id = newElementId,
                        Name = source.Name,
                        Type = source.Type,
                        Specialization = source.Specialization
                    };
                case "association":
                    if (!idMap.TryGetId(IdMapType.AssociationEnd, source.Id, out var newAssociationEndId))
                    {
                        throw new Exception($"idMap does not contain an entry for type {IdMapType.AssociationEnd} with id '{source.Id}'");
                    }
                    return new MappedPathTargetPersistable()
                    {
                        Id = newAssociationEndId,
                        Name = source.Name,
                        Type = source.Type,
                        Specialization = source.Specialization
                    };
                default:
                    throw new NotSupportedException($"{source.Type}");
            }
        }

        /// <summary>
        /// Same rules as the persistable type reference copy, applied to the settings form of a
        /// type reference.
        /// </summary>
        private static TypeReferencePersistable Map(MetadataInstallationTypeReference source, IdMap idMap)
        {
            if (source == null)
            {
                return null;
            }

            return TypeReferencePersistable.Create(
                idMap.TryGetId(IdMapType.Element, source.TypeId, out var newId) ? newId : source.TypeId,
                source.IsNavigable,
                source.IsNullable,
                source.IsCollection,
                source.IsCollection,
                stereotypes: source.Stereotypes.ToList(),
                genericTypeParameters: source.GenericTypeParameters.Select(x => Map(x, idMap)).ToList());
        }

        /// <summary>
        /// Matches by external reference first. With no match it falls back to the first package
        /// with the same name and specialization type id; with several matches it warns and takes
        /// the first. Returns null when nothing matches.
        /// </summary>
        private static PackageModelPersistable GetExistingPackage(MetadataInstallationPackage toInstall, IList<PackageModelPersistable> packages)
        {
            var matchingExternalReference = packages
                .Where(package => !string.IsNullOrWhiteSpace(package.ExternalReference)
                         && package.ExternalReference == toInstall.Id)
                .ToArray();

            switch (matchingExternalReference.Length)
            {
                case 0:
                    return packages.FirstOrDefault(package => package.Name == toInstall.Name
                                                       && package.SpecializationTypeId == toInstall.TypeId);
                case 1:
                    return matchingExternalReference[0];
                default:
                    Logging.Log.Warning($"More than one \"{toInstall.Type}\" package exists with external reference \"{toInstall.Id}\", using first package " +
                                         $"({matchingExternalReference[0].Name}) as the destination to install/merge module metadata.");
                    return matchingExternalReference[0];
            }
        }

        /// <summary>
        /// The external reference, looked up package-wide, wins. Otherwise the first given sibling
        /// with the same name and specialization type id is used. A blank settings id goes straight
        /// to the name match.
        /// </summary>
        private static ElementPersistable FindExisting(
            MetadataInstallationElement toInstall,
            IEnumerable<ElementPersistable> elements,
            IReadOnlyDictionary<string, ElementPersistable> allByExternalReference)
        {
            if (!string.IsNullOrWhiteSpace(toInstall.Id) &&
                allByExternalReference.TryGetValue(toInstall.Id, out var element))
            {
                return element;
            }

            return elements.FirstOrDefault(element => element.Name == toInstall.Name
                                   && element.SpecializationTypeId == toInstall.TypeId);
        }
        
        /// <summary>
        /// Adds each settings association whose id is not yet an external reference among the
        /// package's associations; existing ones are left unchanged. A null list means nothing to
        /// add.
        /// </summary>
        private static async Task UpdateAssociations(
            IEnumerable<MetadataInstallationAssociation> associationsToInstall,
            ICollection<AssociationPersistable> packageAssociations,
            IdMap idMap,
            Func<string, Task> logInfo)
        {
            if (associationsToInstall == null)
            {
                return;
            }

            var existingByExternalReference = packageAssociations
                .Where(x => !string.IsNullOrWhiteSpace(x.ExternalReference))
                .ToDictionary(x => x.ExternalReference, x => x);

            foreach (var settingsAssociation in associationsToInstall)
            {
                if (!existingByExternalReference.ContainsKey(settingsAssociation.Id))
                {
                    // The association's id is what the IdMap gives for the target end's settings
                    // id, the same key the target end's own id uses; both ends and their child
                    // elements are copied through the IdMap.
                    packageAssociations.Add(new AssociationPersistable
                    {
                        Id = idMap.GetOrCreateId(IdMapType.AssociationEnd, settingsAssociation.TargetEnd.Id),
                        SourceEnd = Map(settingsAssociation.SourceEnd, idMap),
                        TargetEnd = Map(settingsAssociation.TargetEnd, idMap),
                        AssociationType = settingsAssociation.Type,
                        AssociationTypeId = settingsAssociation.TypeId,
                        ExternalReference = settingsAssociation.Id,
                        Stereotypes = settingsAssociation.Stereotypes.ToList()
                    });
                    await logInfo($"    Created [{settingsAssociation.Type}] association: {settingsAssociation.SourceEnd?.Name} <-> {settingsAssociation.TargetEnd?.Name}");
                }
            }
        }

        /// <summary>
        /// Copies an association end; null stays null. Its id and the parent id of each child
        /// element come from the IdMap entry for the end's settings id, which PopulateIdMap
        /// registered for new associations.
        /// </summary>
        private static AssociationEndPersistable Map(MetadataInstallationAssociationEnd associationEnd, IdMap idMap)
        {
            if (associationEnd == null)
            {
                return null;
            }

            return new AssociationEndPersistable
            {
                Id = idMap.GetOrCreateId(IdMapType.AssociationEnd, associationEnd.Id),
                SpecializationType = associationEnd.Type,
                SpecializationTypeId = associationEnd.TypeId,
                Name = associationEnd.Name,
                Display = associationEnd.Display,
                TypeReference = Map(associationEnd.TypeReference, idMap),
                Metadata = associationEnd.Metadata,
                Stereotypes = associationEnd.Stereotypes.ToList(),
                Mappings = Map(associationEnd.Mappings, idMap),
                ChildElements = associationEnd.ChildElements.Select(x => Map(x, idMap.GetOrCreateId(IdMapType.AssociationEnd, associationEnd.Id), idMap)).ToList()
            };
        }
    }
}
