/*
 * Keeps a package model as one XML file (root "package") plus per-item XML files for its elements,
 * associations and stereotype definitions in subfolders of the package's directory. The
 * parameterless Load() deserializes the package, turns relative reference paths into absolute ones
 * and reads the subfolders, and Save reverses that. Save rewrites references as relative paths,
 * saves the package file if it changed and then, only for a fully loaded package, syncs each
 * subfolder, deletes stale ones and publishes an update event. Element lookups walk the element
 * tree depth first. GetDesigner and GetReferencedPackages need the Designer property to have been
 * set first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Events;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.Persistence;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Only the XML-mapped members go into the package file; the XmlIgnore collections are read from
/// and written to the Elements, Classes, Associations and Stereotypes subfolders by Load() and
/// Save.
/// </summary>
[XmlRoot("package")]
public class PackageModelPersistable : PersistableBase<PackageModelPersistable>, IEquatable<PackageModelPersistable>, IElementPersistable, IIdentifiablePersistable, IPackageModelPersistable
{
    /// <summary>
    /// Backing fields for the set-once ApplicationId and DesignerId properties; the constructor and
    /// SaveCopy write them directly, which bypasses the set-once guard.
    /// </summary>
    private string _applicationId;
    private string _designerId;
    public const string FileExtension = "pkg.config";

    public static PackageModelPersistable CreateEmpty(
        string specializationTypeId,
        string specializationType,
        string applicationId,
        string designerId,
        string id,
        string name)
    {
        // A null comment, a null icon and empty collections are passed in, and the constructor
        // marks the result fully loaded, so the first Save syncs the (empty) subfolders.
        return new PackageModelPersistable(specializationTypeId, specializationType, applicationId, designerId, id, null, name, null,
            new List<ElementPersistable>(),
            new List<AssociationPersistable>(),
            new List<StereotypeDefinitionPersistable>());
    }

    /// <summary>
    /// Static loader: it deserializes the file at packagePath through XmlSerializationHelper and
    /// then resolves relative reference paths. References with a blank RelativePath keep whatever
    /// AbsolutePath was deserialized.
    /// </summary>
    public static PackageModelPersistable Load(string packagePath, bool thisFileOnly = false)
    {
        var package = XmlSerializationHelper.LoadFromFile<PackageModelPersistable>(packagePath, thisFileOnly);
        // Assign the corrected paths:
        foreach (var reference in package.References.Where(reference => !string.IsNullOrWhiteSpace(reference.RelativePath)))
        {
            // Example: DirectoryPath "/repo/a" and RelativePath "../b/b.pkg.config" give
            // "/repo/b/b.pkg.config".
            reference.AbsolutePath = Path.GetFullPath(Path.Combine(package.DirectoryPath, reference.RelativePath));
        }

        return package;
    }

    /// <summary>
    /// Chooses how Save names the per-item files (see GetElementFileName); a new instance defaults
    /// to id-based names.
    /// </summary>
    [XmlElement("metadataNamingConvention")]
    public MetadataNamingConvention NamingConvention { get; set; } = MetadataNamingConvention.UseIdAsName;

    [XmlArray("references")]
    [XmlArrayItem("reference")]
    public List<PackageReferenceModel> References { get; set; } = new();

    [XmlArray("stereotypes")]
    [XmlArrayItem("stereotype")]
    public List<StereotypePersistable> Stereotypes { get; set; } = new();

    [XmlArray("metadata")]
    [XmlArrayItem("entry")]
    public List<GenericMetadataPersistable> Metadata { get; set; } = new();

    [XmlIgnore]
    public IList<ElementPersistable> Classes { get; set; } = new List<ElementPersistable>();

    [XmlIgnore]
    public IList<AssociationPersistable> Associations { get; set; } = new List<AssociationPersistable>();

    [XmlIgnore]
    public IList<StereotypeDefinitionPersistable> StereotypeDefinitions { get; set; } = new List<StereotypeDefinitionPersistable>();

    /// <summary>
    /// AddReference and RemoveReference append events here; nothing in this class publishes or
    /// clears them.
    /// </summary>
    [XmlIgnore]
    public List<IDomainEvent> DomainEvents { get; set; } = new();

    /// <summary>
    /// Used by XmlSerializer; IsFullyLoaded stays false until Load() runs.
    /// </summary>
    public PackageModelPersistable()
    {
    }

    public PackageModelPersistable(string specializationTypeId,
        string specializationType,
        string applicationId,
        string designerId,
        string id,
        string comment,
        string name,
        IconModelPersistable icon,
        IList<ElementPersistable> classes,
        IList<AssociationPersistable> associations,
        IList<StereotypeDefinitionPersistable> stereotypeDefinitions)
    {
        SpecializationTypeId = specializationTypeId;
        SpecializationType = specializationType;
        _applicationId = applicationId;
        _designerId = designerId;
        Id = id;
        Name = name;
        Comment = comment;
        Icon = icon;
        References = new List<PackageReferenceModel>();
        Classes = classes;
        Associations = associations;
        StereotypeDefinitions = stereotypeDefinitions;
        // The collections passed in are treated as the full content, so Save will sync the
        // subfolders from them.
        IsFullyLoaded = true;
    }

    /// <summary>
    /// The Id as specified by the BralaVo designer.
    /// </summary>
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("type")]
    public string SpecializationType { get; set; }

    [XmlAttribute("typeId")]
    public string SpecializationTypeId { get; set; }

    [XmlElement("applicationId")]
    public string ApplicationId
    {
        get => _applicationId;
        // Set-once rule: once the value is non-null, any further assignment throws, even one with
        // the same value. Assigning while it is still null, including assigning null, is allowed.
        set
        {
            if (_applicationId != null)
            {
                throw new Exception("Cannot change the ApplicationId of this package since it already has been set.");
            }

            _applicationId = value;
        }
    }

    [XmlElement("designerId")]
    public string DesignerId
    {
        get => _designerId;
        // Same set-once rule as ApplicationId.
        set
        {
            if (_designerId != null)
            {
                throw new Exception("Cannot change the DesignerId of this package since it already has been set.");
            }

            _designerId = value;
        }
    }

    [XmlElement("comment")]
    public string Comment { get; set; }

    [XmlElement("name")]
    public string Name { get; set; }

    [XmlElement("icon")]
    public IconModelPersistable Icon { get; set; }

    /// <summary>
    /// User supplied string value this model is linked to.
    /// </summary>
    [XmlElement("externalReference")]
    public string ExternalReference { get; set; }

    [XmlElement("isExternal")]
    public bool IsExternalOld { get; set; }

    [XmlElement("sort-children")]
    public SortChildrenOptions? SortChildren { get; set; }

    /// <summary>
    /// When set, and its directory differs from the current DirectoryPath, Save recursively deletes
    /// that old directory after writing the new files.
    /// </summary>
    [XmlIgnore]
    public string PreviousAbsolutePath { get; set; }

    /// <summary>
    /// Save syncs the subfolders only when this is true. A package that has only been deserialized
    /// therefore writes nothing but its own file.
    /// </summary>
    [XmlIgnore]
    public bool IsFullyLoaded { get; private set; }

    [XmlIgnore]
    internal ApplicationDesignerPersistable Designer { get; set; }

    /// <summary>
    /// base.Load must run first so that DirectoryPath and References are populated before paths are
    /// resolved and subfolders are read.
    /// </summary>
    public override void Load()
    {
        base.Load();
        // Assign the corrected paths:
        foreach (var reference in References.Where(reference => !string.IsNullOrWhiteSpace(reference.RelativePath)))
        {
            reference.AbsolutePath = Path.GetFullPath(Path.Combine(DirectoryPath, reference.RelativePath));
        }

        // Elements are read from both the legacy "Classes" folder and the "Elements" folder. Save
        // writes only to "Elements" and then deletes "Classes", so after one save everything lives
        // under "Elements".
        Classes = PersistableBase<ElementPersistable>.LoadFromDirectory(Path.Combine(DirectoryPath, "Classes"), "*.xml", SearchOption.AllDirectories)
            .Concat(PersistableBase<ElementPersistable>.LoadFromDirectory(Path.Combine(DirectoryPath, "Elements"), "*.xml", SearchOption.AllDirectories))
            .ToList();
        Associations = PersistableBase<AssociationPersistable>.LoadFromDirectory(Path.Combine(DirectoryPath, "Associations"), "*.xml", SearchOption.AllDirectories);
        StereotypeDefinitions = StereotypeDefinitionPersistable.LoadFromDirectory(Path.Combine(DirectoryPath, "Stereotypes"), "*.xml");
        // Only top-level elements get the back-reference to this package here.
        foreach (var c in Classes)
        {
            c.Package = this;
        }

        IsFullyLoaded = true;
    }

    /// <summary>
    /// Finds all elements of the stated type.
    /// </summary>
    public IReadOnlyCollection<ElementPersistable> GetElementsOfType(string typeId)
    {
        // Searches nested ChildElements too, not only top-level Classes.
        return GetMatchedElements(Classes, e => e.SpecializationTypeId == typeId).ToArray();
    }

    public IElementPersistable GetElementById(string elementId)
    {
        // Returns null when nothing matches; SingleOrDefault throws if two elements anywhere in
        // the tree share the id.
        return GetMatchedElements(Classes, e => e.Id == elementId).SingleOrDefault();
    }

    public bool TryGetElementById(string elementId, out IElementPersistable element)
    {
        element = GetElementById(elementId);
        return element != null;
    }

    public IElementPersistable GetElementByExternalReference(string externalReference)
    {
        // Same lookup as GetElementById but by ExternalReference; more than one match throws.
        return GetMatchedElements(Classes, e => e.ExternalReference == externalReference).SingleOrDefault();
    }

    public bool TryGetElementByExternalReference(string externalReference, out IElementPersistable element)
    {
        element = GetElementByExternalReference(externalReference);
        return element != null;
    }

    public IReadOnlyCollection<ElementPersistable> GetChildElementsOf(string elementId)
    {
        return GetMatchedElements(Classes, e => e.ParentFolderId == elementId).ToArray();
    }
    public IReadOnlyCollection<ElementPersistable> FindAllChildElements()
    {
        return GetMatchedElements(Classes, _ => true).ToArray();
    }

    public IReadOnlyCollection<ElementPersistable> FindChildElements(Func<ElementPersistable, bool> matchFunc)
    {
        return GetMatchedElements(Classes, matchFunc).ToArray();
    }

    /// <summary>
    /// Pre-order depth-first walk: each element is tested before its descendants, and children are
    /// searched even if the parent fails. Example: A (match) → B (no) → C (match) yields [A, C].
    /// </summary>
    private IEnumerable<ElementPersistable> GetMatchedElements(IList<ElementPersistable> elements, Func<ElementPersistable, bool> matchFunc)
    {
        var result = new List<ElementPersistable>();
        foreach (var element in elements)
        {
            if (matchFunc(element))
            {
                result.Add(element);
            }

            result.AddRange(GetMatchedElements(element.ChildElements, matchFunc));
        }

        return result;
    }

    /// <summary>
    /// Add's an element directly to the root folder's children.
    /// </summary>
    public void AddElement(ElementPersistable element)
    {
        Classes.Add(element);
        element.Package = this;
        element.ParentFolderId ??= Id;
    }

    [XmlIgnore]
    public List<ElementPersistable> ChildElements => (List<ElementPersistable>)Classes;

    public void Save(MetadataNamingConvention? saveMode = default)
    {
        Save(true, saveMode);
    }

    /// <summary>
    /// A supplied saveMode is stored in NamingConvention, so it decides file names for this save
    /// and for later saves.
    /// </summary>
    public void Save(bool publishChangedEvent, MetadataNamingConvention? saveMode = default)
    {
        if (saveMode.HasValue)
        {
            NamingConvention = saveMode.Value;
        }

        foreach (var reference in References)
        {
            // Module references carry no file paths. File references get RelativePath recomputed
            // from AbsolutePath, e.g. "/repo/a" and "/repo/b/b.pkg.config" give
            // "../b/b.pkg.config".
            if (reference.Module != null)
            {
                reference.RelativePath = null;
                reference.AbsolutePath = null;
            }
            else
            {
                reference.RelativePath = Path.GetRelativePath(DirectoryPath, reference.AbsolutePath);
            }
        }

        // Duplicates are removed using PackageReferenceModel's equality, then sorted by Name so
        // the written order is stable.
        References = References.Distinct().OrderBy(x => x.Name).ToList();

        var hasChanges = SaveIfChanged();

        // Skipped for packages whose subfolders were never read, so the folders are not synced
        // from collections that do not reflect them.
        if (IsFullyLoaded)
        {
            hasChanges |= this.SyncFolder(
                Path.Combine(DirectoryPath, "Stereotypes"),
                StereotypeDefinitions,
                GetStereotypeFileName,
                "xml");

            // Order output by specialization type
            var elementsBySpecialization = Classes.GroupBy(x => x.SpecializationType).ToDictionary(x => x.Key, x => x);
            // One subfolder per specialization type holds the top-level elements of that type.
            // Example: two "Class" elements and one "Enum" element go to Elements/Class and
            // Elements/Enum.
            foreach (var group in elementsBySpecialization)
            {
                hasChanges |= this.SyncFolder(
                    Path.Combine(DirectoryPath, "Elements", group.Key),
                    group.Value,
                    GetElementFileName,
                    "xml");
            }

            if (Directory.Exists(Path.Combine(DirectoryPath, "Elements")))
            {
                // Subfolders named after a type with no remaining elements are removed. Matching
                // uses the dictionary's default case-sensitive string comparison against the
                // folder name.
                foreach (var existingTypeDir in Directory.GetDirectories(Path.Combine(DirectoryPath, "Elements")).Where(x => !elementsBySpecialization.ContainsKey(Path.GetFileName(x))))
                {                    
                    Directory.Delete(existingTypeDir, true);
                    hasChanges = true;
                }
            }

            // Delete old output folder
            if (Directory.Exists(Path.Combine(DirectoryPath, "Classes")))
            {
                // The legacy folder is removed once its elements have been written under
                // "Elements"; this deletion does not set hasChanges.
                DeleteDirectory(Path.Combine(DirectoryPath, "Classes"));
            }

            // Order output by association type
            var associationsByType = Associations.GroupBy(x => x.AssociationType).ToDictionary(x => x.Key, x => x);
            // Associations are split into Associations/<AssociationType> subfolders the same way
            // elements are.
            foreach (var group in associationsByType)
            {
                hasChanges |= this.SyncFolder(
                    Path.Combine(DirectoryPath, "Associations", group.Key),
                    group.Value,
                    GetAssociationFileName,
                    "xml");
            }

            if (Directory.Exists(Path.Combine(DirectoryPath, "Associations")))
            {
                foreach (var existingTypeDir in Directory.GetDirectories(Path.Combine(DirectoryPath, "Associations")).Where(x => !associationsByType.ContainsKey(Path.GetFileName(x))))
                {                    
                    Directory.Delete(existingTypeDir, true);
                    hasChanges = true;
                }

                // Get rid of deprecated top files at the old location
                foreach (var file in Directory.GetFiles(Path.Combine(DirectoryPath, "Associations"), "*.*", SearchOption.TopDirectoryOnly))
                {
                    FileSystem.Delete(file);
                    hasChanges = true;                    
                }
            }

            // The package has moved, so its old directory is removed. This runs after the new
            // location has been written.
            if (!string.IsNullOrWhiteSpace(PreviousAbsolutePath) && DirectoryPath != Path.GetDirectoryName(PreviousAbsolutePath))
            {
                Directory.Delete(Path.GetDirectoryName(PreviousAbsolutePath), true);
            }
        }

        // The event fires only when publishing was requested and the package file or at least one
        // subfolder actually changed.
        if (publishChangedEvent && hasChanges)
        {
            DomainPublisher.Instance.Publish(new PackageUpdatedEvent(this));
        }
    }

    public IList<string> GetFileList()
    {
        // Lists every file under the package directory, recursively, including the subfolders.
        return Directory.EnumerateFiles(DirectoryPath, "*", SearchOption.AllDirectories).ToList();
    }

    public bool Equals(PackageModelPersistable other)
    {
        if (other is null)
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Two instances are equal when their AbsolutePath strings match exactly (ordinal,
        // case-sensitive). Two instances that both have a null path are also equal.
        return string.Equals(AbsolutePath, other.AbsolutePath);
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
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((PackageModelPersistable) obj);
    }

    public override int GetHashCode()
    {
        // Uses the same AbsolutePath as Equals; a null path hashes to 0.
        return AbsolutePath?.GetHashCode() ?? 0;
    }

    public override string ToString()
    {
        return $"{Name} - {AbsolutePath}";
    }

    public void AddReference(PackageReferenceModel reference)
    {
        // A reference whose PackageId is this package's own Id is rejected.
        if (Id == reference.PackageId)
        {
            throw new Exception($"Cannot add package as a reference to itself: {ToString()}");
        }

        // The package is saved, and its update event published, before the reference event is
        // recorded, so a failing save records no event.
        References.Add(reference);
        Save();
        DomainEvents.Add(new PackageReferenceAddedEvent(this, reference));
    }

    public void RemoveReference(PackageReferenceModel reference)
    {
        // Removing a reference that is not in the list still saves and still records a removed
        // event.
        References.Remove(reference);
        Save();
        DomainEvents.Add(new PackageReferenceRemovedEvent(this, reference));
    }

    public void RemoveElement(ElementPersistable element)
    {
        // Elements whose parent is the package, or that are not children, are removed from the
        // top-level list. Otherwise the parent is located anywhere in the tree and the element is
        // removed from its ChildElements. A missing parent throws, while an element absent from
        // the list is ignored.
        if (element.ParentFolderId == Id || !element.IsChild)
        {
            Classes.Remove(element);
        }
        else
        {
            if (TryGetElementById(element.ParentFolderId, out var parent))
            {
                parent.ChildElements.Remove(element);
            }
            else
            {
                throw new Exception("Could not find element to remove.");
            }
        }
    }

    private string GetStereotypeFileName(StereotypeDefinitionPersistable x)
    {
        switch (NamingConvention)
        {
            case MetadataNamingConvention.UseIdAsName:
                return x.Id ?? "";
            case MetadataNamingConvention.UseElementName:
                return $"{PathHelper.ToValidFileName(x.Name)}__{ToShortGuid(x.Id)}";
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private string GetElementFileName(ElementPersistable x)
    {
        switch (NamingConvention)
        {
            case MetadataNamingConvention.UseIdAsName:
                return x.Id ?? "";
            case MetadataNamingConvention.UseElementName:
                // A null Name yields just "__<short id>".
                return $"{(x.Name != null ? PathHelper.ToValidFileName(x.Name) : null)}__{ToShortGuid(x.Id)}";
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private string GetAssociationFileName(AssociationPersistable x)
    {
        switch (NamingConvention)
        {
            case MetadataNamingConvention.UseIdAsName:
                return x.Id ?? "";
            case MetadataNamingConvention.UseElementName:
                // An association whose two end types are both unnamed keeps its existing file name
                // when one is known.
                if (x.SourceEnd.TypeReference.TypeName is null && x.TargetEnd.TypeReference.TypeName is null && x.FileNameWithoutExtension is not null)
                {
                    return x.FileNameWithoutExtension;
                }
                // Each end prefers its own Name over its type name. Example: source end with no
                // name and type "Order", target end named "Lines" gives "Order_to_Lines__<short
                // id>".
                string sourceName = (x.SourceEnd.Name != null ? PathHelper.ToValidFileName(x.SourceEnd.Name) : null)
                    ?? (x.SourceEnd.TypeReference.TypeName != null ? PathHelper.ToValidFileName(x.SourceEnd.TypeReference.TypeName) : null);
                string targetName = (x.TargetEnd.Name != null ? PathHelper.ToValidFileName(x.TargetEnd.Name) : null)
                    ?? (x.TargetEnd.TypeReference.TypeName != null ? PathHelper.ToValidFileName(x.TargetEnd.TypeReference.TypeName) : null);
                return $"{sourceName ?? ""}_to_{targetName ?? ""}__{ToShortGuid(x.Id)}";
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Input that is not a GUID, including null, is returned unchanged. A GUID's bytes, in
    /// Guid.ToByteArray order, are encoded with the given alphabet and cut to 8 characters, so two
    /// different GUIDs can end up with the same short form.
    /// </summary>
    internal static string ToShortGuid(string input)
    {
        if (!Guid.TryParse(input, out var guid))
        {
            return input;
        }

        return EncodingUtils.ToBaseN(guid.ToByteArray(), "0123456789bcdfghjklmnpqrstvwxyz")[..8];
    }

    public IReadOnlyCollection<ReferencedPackageInfo> GetActualReferencedPackages()
    {
        // Each of the four collections may be null and is then skipped. The combined result is
        // deduplicated using ReferencedPackageInfo equality.
        return (Classes ?? Enumerable.Empty<ElementPersistable>()).SelectMany(x => x.GetActualReferencedPackages()).Concat(
            Associations?.SelectMany(x => x.GetActualReferencedPackages()) ?? Enumerable.Empty<ReferencedPackageInfo>()).Concat(
            Stereotypes?.SelectMany(x => x.GetActualReferencedPackages()) ?? Enumerable.Empty<ReferencedPackageInfo>()).Concat(
            StereotypeDefinitions?.SelectMany(x => x.GetActualReferencedPackages()) ?? Enumerable.Empty<ReferencedPackageInfo>()).Distinct().ToArray();
    }
    
    public PackageModelPersistable SaveCopy(string absolutePath, string applicationId, out IDictionary<string, IIdentifiablePersistable> copyMap)
    {
        var sourcePackage = this;
        // The copy starts from the file on disk, so unsaved in-memory changes of this instance are
        // not copied. The first Save writes it to the new path under a new Id and application.
        var targetPackage = Load(AbsolutePath);
        targetPackage.AbsolutePath = absolutePath;
        targetPackage._applicationId = applicationId;
        targetPackage.Id = Guid.NewGuid().ToString().ToLower();
        targetPackage.Save();

        // Reloaded from the new location so that the Id rewrites below act on the copy's own
        // objects.
        targetPackage = Load(absolutePath);
        // Keys are the original ids and values are the copied objects, which then receive new ids.
        // Dictionary.Add throws if an original id appears twice.
        copyMap = new Dictionary<string, IIdentifiablePersistable>();

        copyMap.Add(sourcePackage.Id, targetPackage);

        // FindAllChildElements includes nested elements, so every element in the tree and its
        // generic types get fresh lowercase GUIDs.
        foreach (var element in targetPackage.FindAllChildElements())
        {
            copyMap.Add(element.Id, element);
            element.Id = Guid.NewGuid().ToString().ToLower();
            foreach (var genericType in element.GenericTypes)
            {
                copyMap.Add(genericType.Id, genericType);
                genericType.Id = Guid.NewGuid().ToString().ToLower();
            }
            element.PackageId = targetPackage.Id;
        }

        foreach (var association in targetPackage.Associations)
        {
            copyMap.Add(association.SourceEnd.Id, association.SourceEnd);
            copyMap.Add(association.TargetEnd.Id, association.TargetEnd);

            association.Id = Guid.NewGuid().ToString().ToLower();
            association.SourceEnd.Id = Guid.NewGuid().ToString().ToLower();
            // The target end is given the association's new Id, while the source end gets its own
            // new Id.
            association.TargetEnd.Id = association.Id;
        }

        foreach (var stereotypeDefinition in targetPackage.StereotypeDefinitions)
        {
            copyMap.Add(stereotypeDefinition.Id, stereotypeDefinition);
            stereotypeDefinition.Id = Guid.NewGuid().ToString().ToLower();
            stereotypeDefinition.PackageId = targetPackage.Id;

            foreach (var stereotypeProperty in stereotypeDefinition.Properties)
            {
                copyMap.Add(stereotypeProperty.Id, stereotypeProperty);
                stereotypeProperty.Id = Guid.NewGuid().ToString().ToLower();
            }
        }

        // Only once every new id exists can ReplaceTargetIds use the map to rewrite references
        // inside each item.
        foreach (var element in targetPackage.Classes)
        {
            element.ReplaceTargetIds(copyMap);
        }

        foreach (var association in targetPackage.Associations)
        {
            association.ReplaceTargetIds(copyMap);
        }

        foreach (var stereotypeDefinition in targetPackage.StereotypeDefinitions)
        {
            stereotypeDefinition.ReplaceTargetIds(copyMap);
        }

        // The second save writes the new ids and the rewritten references to disk.
        targetPackage.Save();
        return targetPackage;
    }

    public IEnumerable<IPackageModelPersistable> GetReferencedPackages()
    {
        // GetDesigner throws when Designer is unset, so the null checks only catch a missing
        // Application or Solution.
        var application = GetDesigner()?.Application as ApplicationPersistable;
        if (application == null)
        {
            throw new Exception("Could not access the Application for this package. Ensure that it was loaded via the Solution -> Application -> Designer.");
        }
        var solution = GetDesigner()?.Application?.Solution as SolutionPersistable;
        if (solution == null)
        {
            throw new Exception("Could not access the Solution for this package. Ensure that it was loaded via the Solution -> Application -> Designer.");
        }
        // The Select is lazy, so packages are loaded each time the result is enumerated. A file
        // reference to a missing file yields a null entry, and a module reference throws unless
        // exactly one installed module matches.
        return  References.Select(x =>
        {
            if (x.Module == null)
            {
                return File.Exists(x.AbsolutePath) ? Load(x.AbsolutePath) : null;
            }
            var installedModule = application.Modules.Single(m => m.ModuleId == x.Module);
            return solution.GetModuleConfiguration(installedModule).GetPackage(x.PackageId);
        });
    }

    /// <summary>
    /// These interface members forward to the public methods; the element-by-id variant casts its
    /// result to the persistence-library interface type.
    /// </summary>
    IEnumerable<Mimedor.Persistence.IElementPersistable> IPackageModelPersistable.GetElementsOfType(string typeId) => GetElementsOfType(typeId);

    Mimedor.Persistence.IElementPersistable IPackageModelPersistable.GetElementById(string typeId) => (Mimedor.Persistence.IElementPersistable)GetElementById(typeId);
    
    IReadOnlyCollection<Mimedor.Persistence.IElementPersistable> IPackageModelPersistable.FindChildElements(Func<Mimedor.Persistence.IElementPersistable, bool> matchFunc) => FindChildElements(matchFunc);

    public Mimedor.Persistence.IApplicationDesignerPersistable GetDesigner()
    {
        // Throws unless Designer was set by the code that loaded this package.
        return Designer ?? throw new Exception("Designer has not been set. Access this package from the designer to ensure that this property is populated.");
    }

    IIconModelPersistable IPackageModelPersistable.Icon => Icon;

    Mimedor.Persistence.SortChildrenOptions? IPackageModelPersistable.SortChildren
    {
        // Converts between this assembly's enums and the persistence library's enums in both
        // directions, passing a null value through unchanged.
        get => SortChildren?.ToSdk();
        set => SortChildren = value?.ToInternal();
    }

    Mimedor.Persistence.MetadataNamingConvention IPackageModelPersistable.NamingConvention
    {
        get => NamingConvention.ToSdk();
        set => NamingConvention = value.ToInternal();
    }

    IEnumerable<IPackageReferenceModelPersistable> IPackageModelPersistable.References => References;

    /// <summary>
    /// Each access creates a new wrapper over the same underlying list, so changes made through any
    /// wrapper reach that list.
    /// </summary>
    IStereotypePersistableCollection IPackageModelPersistable.Stereotypes => new StereotypePersistableCollection(this, Stereotypes);

    IGenericMetadataPersistableCollection IPackageModelPersistable.Metadata => new GenericMetadataPersistable.GenericMetadataPersistableCollection(this, Metadata);

    IElementPersistableCollection IPackageModelPersistable.Classes => new ElementPersistable.ElementPersistableCollection(this, Classes);

    IAssociationPersistableCollection IPackageModelPersistable.Associations => new AssociationPersistableCollection(this, Associations);

    /// <summary>
    /// Same as Save(default): an update event is published when something changed.
    /// </summary>
    public void Save() => Save(publishChangedEvent: true);

}
