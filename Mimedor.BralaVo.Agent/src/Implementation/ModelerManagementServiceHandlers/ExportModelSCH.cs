/*
 * Turns a list of package DTOs into one XML metadata-installation document for a modeler. Handle
 * maps each package through MapPackage, which fans out into the Map overloads for elements,
 * associations, association ends, type references, mappings and diagrams. Elements recurse through
 * their children, and type references recurse through their generic parameters. Stereotypes,
 * metadata and element-to-element mappings are copied with AutoMapper, and the solution context
 * supplies the current application id used to flag foreign mappings. Packages, root elements and
 * associations are sorted by fixed keys, and mapping an element's children also changes the DTOs
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Mappings;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers
{
    /// <summary>
    /// Holds no state beyond its three injected services, and each Handle call builds a fresh
    /// document.
    /// </summary>
    public class ExportModelSCH
    {
        /// <summary>
        /// Converts stereotype, metadata and element-to-element mapping lists into their
        /// persistable forms.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Read only for the current application id when checking element mappings.
        /// </summary>
        private readonly ISolutionContext _solutionContext;
        private readonly ITaskTracker _taskTracker;

        public ExportModelSCH(IMapper mapper, ISolutionContext solutionContext, ITaskTracker taskTracker)
        {
            _mapper = mapper;
            _solutionContext = solutionContext;
            _taskTracker = taskTracker;
        }

        /// <summary>
        /// The work is synchronous and only wrapped in an already completed task, so awaiting it
        /// adds no concurrency.
        /// </summary>
        public async Task<string> Handle(string modelerId, List<PackageModelDTO> packages, CancellationToken cancellationToken = default)
        {
            MetadataInstallationSetting? metadata = null;

            // The mapping runs as a tracked task for progress reporting. The metadata local is
            // assigned inside the callback and read after StartTask returns.
            _taskTracker.StartTask("Exporting metadata", () =>
            {
                // Packages are ordered by their mapped type and then by name, so two packages of
                // the same type come out alphabetically.
                metadata = new MetadataInstallationSetting()
                {
                    AbsolutePath = null,
                    TargetDesignerId = modelerId,
                    Package = packages.Select(MapPackage).OrderBy(package => package.Type).ThenBy(package => package.Name).ToArray()
                };
            }, null, "Exported metadata.", false, false);

            return await Task.FromResult(XmlSerializationHelper.Serialize(metadata, SerializationOptions.OmitXmlDeclaration));
        }

        /// <summary>
        /// Associations are sorted after mapping, by association type and then by the type ids of
        /// the source and target ends; a null end or type reference gives a null key. Only
        /// references with a blank Module are kept. Each gets a path relative to the package file's
        /// folder, with forward slashes: for package C:\a\b\p.pkg and reference C:\a\c\r.pkg the
        /// result is ../c/r.pkg.
        /// </summary>
        private MetadataInstallationPackage MapPackage(PackageModelDTO package)
        {
            // Only classes whose ParentFolderId equals the package id become root elements here,
            // sorted by Order, then type, then name. Deeper classes are reached through
            // Map(ElementDTO, ...), which looks them up in the same package.Classes list.
            return new MetadataInstallationPackage
            {
                AbsolutePath = null,
                TypeId = package.SpecializationTypeId,
                Type = package.SpecializationType,
                Name = package.Name,
                Id = package.Id,
                Stereotypes = _mapper.Map<List<StereotypePersistable>>(package.Stereotypes),
                Elements = package.Classes.Where(element => element.ParentFolderId == package.Id)
                    .OrderBy(element => element.Order)
                    .ThenBy(element => element.SpecializationType)
                    .ThenBy(element => element.Name)
                    .Select(element => Map(element, package)).ToArray(),
                Associations = package.Associations
                    .Select(x => Map(x, package))
                    .OrderBy(x => x.Type)
                    .ThenBy(x => x.SourceEnd?.TypeReference?.TypeId)
                    .ThenBy(x => x.TargetEnd?.TypeReference?.TypeId)
                    .ToArray(),
                References = package.References
                    .Where(x => string.IsNullOrWhiteSpace(x.Module))
                    .Select(x => new MetadataInstallationPackageReference()
                    {
                        PackageId = x.PackageId,
                        Include = x.Name,
                        IsExternal = x.IsExternal,
                        RelativePath = Path.GetRelativePath(Path.GetDirectoryName(package.AbsolutePath), x.AbsolutePath).Replace('\\', '/')
                    })
                    .ToList(),
                Metadata = package.Metadata.Select(x => new GenericMetadataPersistable()
                {
                    Key = x.Key,
                    Value = x.Value,
                }).ToList()
            };
        }

        /// <summary>
        /// Merges folder-parented classes into the element's own ChildElements list in place, then
        /// applies the element's sort option. Each child is then mapped recursively with the same
        /// package.
        /// </summary>
        private MetadataInstallationElement Map(ElementDTO element, PackageModelDTO package)
        {
            var childElements = element.ChildElements;
            // Inserting in ascending Order keeps earlier insertions from shifting later targets.
            // With children [A, B], X at Order 0 and Y at Order 2 give [X, A, B] and then [X, A,
            // Y, B]. A child with no Order sorts first and is appended at the end.
            foreach (var childElement in package.Classes.Where(item => item.ParentFolderId == element.Id).OrderBy(x => x.Order))
            {
                // List.Insert throws ArgumentOutOfRangeException when Order is negative or larger
                // than the current count.
                childElements.Insert(childElement.Order ?? childElements.Count, childElement);
            }

            // Only SortByTypeAndName and SortByName reorder children; for the other options the
            // merged order above is what gets exported.
            switch (element.SortChildren)
            {
                case null:
                case SortChildrenOptions.SortByTypeThenManually:
                case SortChildrenOptions.Manually:
                    // Not set
                    break;
                case SortChildrenOptions.SortByTypeAndName:
                    childElements = childElements
                        .OrderBy(x => x.SpecializationType)
                        .ThenBy(x => x.Name)
                        .ThenBy(x => x.TypeReference)
                        .ToList();
                    break;
                case SortChildrenOptions.SortByName:
                    childElements = childElements
                        .OrderBy(x => x.Name)
                        .ThenBy(x => x.TypeReference)
                        .ToList();
                    break;
                // Any SortChildren value outside the named options stops the whole export with an
                // exception.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // A null IsMapped or IsAbstract becomes false, while a null GenericTypes list stays
            // null instead of becoming empty.
            return new MetadataInstallationElement
            {
                TypeId = element.SpecializationTypeId,
                Type = element.SpecializationType,
                Name = element.Name,
                Id = element.Id,
                TypeReference = Map(element.TypeReference),
                GenericTypes = element.GenericTypes?.Select(x => x.Name).ToList(),
                Metadata = _mapper.Map<List<GenericMetadataPersistable>>(element.Metadata),
                Stereotypes = _mapper.Map<List<StereotypePersistable>>(element.Stereotypes),
                IsMapped = element.IsMapped == true,
                Mapping = Map(element.Mapping),
                Mappings = _mapper.Map<List<ElementToElementMappingPersistable>>(element.Mappings),
                IsAbstract = element.IsAbstract == true,
                Comment = element.Comment,
                Display = element.Display,
                Value = element.Value,
                Diagram = Map(element.Diagram),
                ChildElements = childElements.Select(childElement => Map(childElement, package)).ToArray()
            };
        }

        /// <summary>
        /// Returns null for a missing mapping. Otherwise the mapping is copied as it is, including
        /// a foreign application id, and the only effect of the check is a warning.
        /// </summary>
        private MetadataInstallationMapping? Map(Contracts.CommonPackages.Mapping.ElementMappingDTO? mapping)
        {
            if (mapping == null)
            {
                return null;
            }

            // A blank ApplicationId counts as the current application and raises no warning. The
            // warning is logged once per foreign mapping, so several such mappings log several
            // times.
            if (!string.IsNullOrWhiteSpace(mapping.ApplicationId) && mapping.ApplicationId != _solutionContext.Application.Id)
            {
                Log.Warning("One or more mappings are to other applications, which is unsupported by Mimedor Architect metadata installers.");
            }

            return new MetadataInstallationMapping
            {
                ApplicationId = mapping.ApplicationId,
                MetadataId = mapping.MetadataId,
                MappingSettingsId = mapping.MappingSettingsId,
                AutoSyncTypeReference = mapping.AutoSyncTypeReference,
                Path = mapping.Path.Select(path => new MetadataInstallationMappingPathTarget
                {
                    Id = path.Id,
                    Name = path.Name,
                    Type = path.Type,
                    Specialization = path.Specialization
                }).ToList()
            };
        }

        /// <summary>
        /// Only the diagram's target package id is exported.
        /// </summary>
        private MetadataInstallationDiagram? Map(Contracts.CommonPackages.Diagram.DiagramDTO? diagram)
        {
            if (diagram == null)
            {
                return null;
            }

            return new MetadataInstallationDiagram
            {
                TargetPackageId = diagram.TargetPackageId
            };
        }

        private MetadataInstallationTypeReference? Map(Contracts.CommonPackages.TypeReferenceDTO? typeReference)
        {
            if (typeReference == null)
            {
                return null;
            }
            // Generic type parameters go through this same overload, so nested generic arguments
            // are mapped to any depth.
            return new MetadataInstallationTypeReference
            {
                TypeId = typeReference.TypeId,
                IsNavigable = typeReference.IsNavigable,
                IsNullable = typeReference.IsNullable,
                IsCollection = typeReference.IsCollection,
                TypeName = typeReference.TypeName,
                GenericTypeParameters = typeReference.GenericTypeParameters.Select(Map).ToList(),
                Stereotypes = _mapper.Map<List<StereotypePersistable>>(typeReference.Stereotypes),
            };
        }

        /// <summary>
        /// The package is passed on so that child elements of the ends can pick up their
        /// folder-parented children.
        /// </summary>
        private MetadataInstallationAssociation Map(AssociationDTO association, PackageModelDTO package)
        {
            return new MetadataInstallationAssociation
            {
                Id = association.Id,
                Type = association.AssociationType,
                TypeId = association.AssociationTypeId,
                SourceEnd = Map(association.SourceEnd, package),
                TargetEnd = Map(association.TargetEnd, package),
                Stereotypes = _mapper.Map<List<StereotypePersistable>>(association.Stereotypes),
            };
        }

        private MetadataInstallationAssociationEnd Map(AssociationEndDTO associationEnd, PackageModelDTO package)
        {
            // A null end maps to null, which is why the association sorting in MapPackage uses
            // null-conditional access.
            if (associationEnd == null)
            {
                return null;
            }
            return new MetadataInstallationAssociationEnd
            {
                Id = associationEnd.Id,
                Type = associationEnd.SpecializationType,
                TypeId = associationEnd.SpecializationTypeId,
                Name = associationEnd.Name,
                Display = associationEnd.Display,
                TypeReference = Map(associationEnd.TypeReference),
                Metadata = _mapper.Map<List<GenericMetadataPersistable>>(associationEnd.Metadata),
                Stereotypes = _mapper.Map<List<StereotypePersistable>>(associationEnd.Stereotypes),
                Mappings = _mapper.Map<List<ElementToElementMappingPersistable>>(associationEnd.Mappings),
                ChildElements = associationEnd.ChildElements.Select(x => Map(x, package)).ToArray()
            };
        }
    }
}
