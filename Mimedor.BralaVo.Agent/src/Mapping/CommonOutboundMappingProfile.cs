/*
 * Registers AutoMapper maps that turn persistence model objects into their DTO counterparts, so
 * callers can convert a persisted solution model into contract types. Nearly all maps rely on
 * AutoMapper's default matching of same-named members, and only the element and
 * designer-settings-reference maps add custom rules. The constructor registers every map when the
 * profile is built. The element-to-element maps are split into a helper, which the constructor
 * calls before it registers the diagram and designer maps.
 */
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Diagram;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Mapping;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Mappings;
using Mimedor.BralaVo.Agent.Persistence.Model.Visual;
using Mimedor.BralaVo.Packaging.Api;

namespace Mimedor.BralaVo.Agent.Mapping
{
    public class CommonOutboundMappingProfile : AutoMapper.Profile
    {
        public CommonOutboundMappingProfile()
        {
            CreateMap<Icon, IconDTO>();
            CreateMap<IconModelPersistable, IconDTO>();
            CreateMap<StereotypeDefinitionPersistable, StereotypeDefinitionDTO>();
            CreateMap<StereotypeDefinitionTargetTypePersistable, StereotypeDefinitionTargetTypeDTO>();
            CreateMap<StereotypePropertyDefinitionPersistable, StereotypePropertyDefinitionDTO>();
            CreateMap<Folder, FolderDTO>();
            CreateMap<StereotypePersistable, StereotypeDTO>();
            CreateMap<StereotypePropertyPersistable, StereotypePropertyDTO>();
            CreateMap<AssociationEndPersistable, AssociationEndDTO>();

            // PackageModelPersistable is registered twice, here to PackageModelDTO and below to
            // PackageIdentifierModelDTO; the destination type requested at the Map call decides
            // which map runs.
            CreateMap<PackageModelPersistable, PackageModelDTO>();

            // Two different sources can produce a PackageIdentifierModelDTO: a package reference
            // or a full package model.
            CreateMap<PackageReferenceModel, PackageIdentifierModelDTO>();
            CreateMap<PackageModelPersistable, PackageIdentifierModelDTO>();


            // An element with no SpecializationType comes out as "Class"; for example, null
            // becomes "Class", while any value that is set passes through unchanged.
            CreateMap<ElementPersistable, ElementDTO>()
                .ForMember(x => x.SpecializationType, o => o.MapFrom(m => m.SpecializationType ?? "Class"))
                ;

            CreateMap<GenericMetadataPersistable, KeyValuePairDTO>();
            CreateMap<AssociationPersistable, AssociationDTO>();
            CreateMap<TypeReferencePersistable, TypeReferenceDTO>();
            CreateMap<GenericType, GenericTypeDTO>();
            CreateMap<ImplementedTraitPersistable, ImplementedTraitDTO>();
            CreateMap<BasicMappingModelPersistable, ElementMappingDTO>();
            CreateMap<MappedPathTargetPersistable, MappedPathTargetDTO>();

            ConfigureElementToElementMapping();

            // One diagram source type feeds both ClassDiagramDTO and DiagramDTO, and the type the
            // caller requests selects the map.
            CreateMap<DiagramPersistable, ClassDiagramDTO>();
            CreateMap<DiagramPersistable, DiagramDTO>();
            CreateMap<AssociationVisualPersistable, AssociationVisualDTO>();
            CreateMap<ElementVisualPersistable, ClassVisualDTO>();
            CreateMap<Point, PointDTO>();
            CreateMap<Size, SizeSettingsDTO>();

            CreateMap<ApplicationDesignerPersistable, DesignerConfigDTO>();
            // IsFound and Location are filled by calling the reference's IsFound() and
            // GetLocation() methods each time this map runs.
            CreateMap<DesignerSettingsReference, DesignerSettingsReferenceDTO>()
                .ForMember(x => x.IsFound, o => o.MapFrom(x => x.IsFound()))
                .ForMember(x => x.Location, o => o.MapFrom(x => x.GetLocation()));
        }

        /// <summary>
        /// Groups the element-to-element maps (mapping, mapped end, end source and solution
        /// identifier), and the constructor calls it during registration.
        /// </summary>
        private void ConfigureElementToElementMapping()
        {
            CreateMap<ElementToElementMappingPersistable, ElementToElementMappingDTO>();
            CreateMap<ElementToElementMappedEndPersistable, ElementToElementMappedEndDTO>();
            CreateMap<ElementToElementMappedEndSourcePersistable, ElementToElementMappedEndSourceDTO>();
            CreateMap<ElementSolutionIdentifierPersistable, ElementSolutionIdentifierDTO>();
        }
    }
}
