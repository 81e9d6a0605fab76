/*
 * AutoMapper profile that copies inbound DTOs onto persistence model types. The constructor first
 * sets how members are chosen: properties only, never fields. It then registers the package,
 * designer and folder maps and calls three helpers that add the domain, mapping-model and
 * element-to-element maps. Members marked Ignore are not written by the mapper, so those values
 * must come from somewhere other than the DTO.
 */
using AutoMapper;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Diagram;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Mapping;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Mappings;
using Mimedor.BralaVo.Agent.Persistence.Model.Visual;

namespace Mimedor.BralaVo.Agent.Mapping
{
    public class InboundMappingProfile : Profile
    {
        public InboundMappingProfile()
        {
            // Public fields on either side are neither read nor written, and configuration
            // validation does not report them.
            ShouldMapField = fieldInfo => false;
            ShouldMapProperty = propertyInfo => true;

            // ApplicationId and DesignerId have no DTO source, so they are left untouched instead
            // of being reported as unmapped.
            CreateMap<PackageModelDTO, PackageModelPersistable>()
                .ForMember(x => x.ApplicationId, o => o.Ignore())
                .ForMember(x => x.DesignerId, o => o.Ignore());
            CreateMap<PackageIdentifierModelDTO, PackageReferenceModel>()
                .ForMember(x => x.RelativePath, o => o.Ignore());
            CreateMap<ModelerModelDTO, ApplicationDesignerPersistable>()
                .IgnoreAllPropertiesWithAnInaccessibleSetter()
                .ForMember(x => x.Settings, o => o.Ignore());
            CreateMap<FolderDTO, Folder>();

            ConfigureDomainMappings();
            ConfigureDTOModelMappings();
            ConfigureElementToElementMapping();
        }

        /// <summary>
        /// None of these maps configures its members, so each one depends entirely on matching
        /// names between the DTO and the persistable.
        /// </summary>
        private void ConfigureDomainMappings()
        {
            CreateMap<AssociationDTO, AssociationPersistable>();
            CreateMap<AssociationEndDTO, AssociationEndPersistable>();
            CreateMap<ElementDTO, ElementPersistable>();
            CreateMap<KeyValuePairDTO, GenericMetadataPersistable>();
            CreateMap<GenericTypeDTO, GenericType>();
            CreateMap<TypeReferenceDTO, TypeReferencePersistable>();
            CreateMap<DiagramDTO, DiagramPersistable>();
            // Two DTO types map onto the same DiagramPersistable, so either kind of diagram is
            // stored in one persisted shape.
            CreateMap<ClassDiagramDTO, DiagramPersistable>();
            CreateMap<AssociationVisualDTO, AssociationVisualPersistable>();
            CreateMap<ClassVisualDTO, ElementVisualPersistable>();
            CreateMap<SizeDTO, Size>();
            CreateMap<PointDTO, Point>();
            CreateMap<StereotypeDTO, StereotypePersistable>();
            CreateMap<StereotypePropertyDTO, StereotypePropertyPersistable>();
            CreateMap<StereotypeDefinitionDTO, StereotypeDefinitionPersistable>();
            CreateMap<StereotypeDefinitionTargetTypeDTO, StereotypeDefinitionTargetTypePersistable>();
            CreateMap<StereotypePropertyDefinitionDTO, StereotypePropertyDefinitionPersistable>();
            CreateMap<IconDTO, IconModelPersistable>();
            CreateMap<ImplementedTraitDTO, ImplementedTraitPersistable>();
        }

        private void ConfigureDTOModelMappings()
        {
            CreateMap<ElementMappingDTO, BasicMappingModelPersistable>();
            CreateMap<MappedPathTargetDTO, MappedPathTargetPersistable>();
        }

        private void ConfigureElementToElementMapping()
        {
            // MemberList.Destination makes validation require a source for every destination
            // member, which is also the default for CreateMap.
            CreateMap<ElementToElementMappingDTO, ElementToElementMappingPersistable>(MemberList.Destination);
            CreateMap<ElementToElementMappedEndDTO, ElementToElementMappedEndPersistable>(MemberList.Destination);
            CreateMap<ElementToElementMappedEndSourceDTO, ElementToElementMappedEndSourcePersistable>(MemberList.Destination);
            CreateMap<ElementSolutionIdentifierDTO, ElementSolutionIdentifierPersistable>(MemberList.Destination);
        }
    }
}
