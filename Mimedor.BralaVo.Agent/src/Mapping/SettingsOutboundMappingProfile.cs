/*
 * AutoMapper profile that turns persisted designer, package, element, association, mapping,
 * diagram and script settings into their DTO counterparts. Most maps rely on AutoMapper matching
 * members with the same name. The few ForMember calls link properties whose names differ between
 * model and DTO. Nested members are converted through the other pairs registered here, so a whole
 * settings tree maps in one call once this profile is part of the mapper configuration.
 */
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using AssociationCreationOption = Mimedor.BralaVo.Agent.Persistence.Model.Common.AssociationCreationOption;
using ElementCreationOption = Mimedor.BralaVo.Agent.Persistence.Model.Common.ElementCreationOption;
using RunScriptOption = Mimedor.BralaVo.Agent.Persistence.Model.Common.RunScriptOption;
using StereotypeCreationOption = Mimedor.BralaVo.Agent.Persistence.Model.Common.StereotypeCreationOption;

namespace Mimedor.BralaVo.Agent.Mapping
{
    using AutoMapper;
    using Persistence.Model.Modeling;

    public class SettingsOutboundMappingProfile : Profile
    {
        public SettingsOutboundMappingProfile()
        {
            CreateMap<DesignerSettingsPersistable, ModelerSettingsDTO>();
            // The DTO's AcceptedChildren is filled from the persisted TypeOrder, because the names
            // differ and convention matching would not link them.
            CreateMap<PackageSettingsPersistable, PackageSettingsDTO>()
                .ForMember(x => x.AcceptedChildren, o => o.MapFrom(r => r.TypeOrder));
            CreateMap<TypeOrderPersistable, TypeOrderDTO>();

            // Include registers each derived pair under the base map. A ContextMenuOption whose
            // runtime type is RunScriptOption therefore maps to a RunScriptOptionDTO, not a plain
            // ContextMenuOptionDTO. Each included pair still needs its own CreateMap, given just
            // below or, for MappingOption, further down.
            CreateMap<ContextMenuOption, ContextMenuOptionDTO>()
                .Include<ElementCreationOption, ElementCreationOptionDTO>()
                .Include<AssociationCreationOption, AssociationCreationOptionDTO>()
                .Include<StereotypeCreationOption, StereotypeCreationOptionDTO>()
                .Include<MappingOption, MappingOptionDTO>()
                .Include<RunScriptOption, RunScriptOptionDTO>();
            CreateMap<ElementCreationOption, ElementCreationOptionDTO>();
            CreateMap<AssociationCreationOption, AssociationCreationOptionDTO>();
            CreateMap<AssociationEndCreationDefaults, AssociationEndCreationDefaultsDTO>();
            CreateMap<StereotypeCreationOption, StereotypeCreationOptionDTO>();
            CreateMap<RunScriptOption, RunScriptOptionDTO>();

            CreateMap<SuggestionSettingPersistable, SuggestionSettingsDTO>();
            // Same TypeOrder-to-AcceptedChildren renaming as for package settings.
            CreateMap<ElementSettingPersistable, ElementSettingsDTO>()
                .ForMember(x => x.AcceptedChildren, o => o.MapFrom(r => r.TypeOrder));
            CreateMap<ImplementedTraitPersistable, ImplementedTraitDTO>();
            CreateMap<MappingSettingPersistable, MappingSettingsDTO>();
            CreateMap<ElementMappingSettingPersistable, ElementMappingSettingDTO>();
            CreateMap<ElementMappingCriteriaSettingPersistable, ElementMappingCriteriaSettingDTO>();
            CreateMap<ElementMappingTypeCreationSettingPersistable, ElementMappingTypeCreationSettingDTO>();
            CreateMap<AssociationSettingsPersistable, AssociationSettingsDTO>();
            // Again AcceptedChildren is sourced from TypeOrder.
            CreateMap<AssociationEndSettingsPersistable, AssociationEndSettingsDTO>()
                .ForMember(x => x.AcceptedChildren, o => o.MapFrom(r => r.TypeOrder));
            CreateMap<AssociationPointerSettings, AssociationPointerSettingsDTO>();
            // The DTO's TargetTypes is taken from TargetTypesNew, not from a property of the same
            // name.
            CreateMap<TypeReferenceSettingPersistable, TypeReferenceSettingDTO>()
                .ForMember(x => x.TargetTypes, o => o.MapFrom(r => r.TargetTypesNew));
            CreateMap<TargetTypePersistable, TargetTypeDTO>();
            CreateMap<StereotypeSettingsPersistable, StereotypeSettingsDTO>();
            CreateMap<TargetTypeOption, TargetTypeOptionDTO>();
            CreateMap<MappingSettingPersistable, MappingSettingsDTO>();
            CreateMap<ElementMappingSettingPersistable, ElementMappingSettingDTO>();
            CreateMap<ElementMappingCriteriaSettingPersistable, ElementMappingCriteriaSettingDTO>();
            CreateMap<ElementMappingMapToSettingPersistable, ElementMappingMapToSettingDTO>();
            CreateMap<ElementMappingBehaviourPersistable, ElementMappingBehaviourSettingDTO>();
            CreateMap<AdvancedMappingSettingsPersistable, AdvancedMappingSettingsDTO>();
            CreateMap<AdvancedMappingTypePersistable, AdvancedMappingMappingTypeDTO>();
            // Type pairs need not share names, because only member names are matched by
            // convention; here MappableElementSettingPersistable becomes
            // AdvancedMappingElementSettingDTO.
            CreateMap<MappableElementSettingPersistable, AdvancedMappingElementSettingDTO>();
            CreateMap<MappableElementSettingIdentifierPersistable, MappingElementSettingIdentifierDTO>();
            CreateMap<MappingOption, MappingOptionDTO>();
            // Diagram visuals, covering shapes, stereotypes, associations and their path, text,
            // SVG, size and position settings, map one-to-one by member name.
            CreateMap<DiagramSettings, DiagramSettingsDTO>();
            CreateMap<ElementVisualSettingsPersistable, ElementVisualSettingsDTO>();
            CreateMap<ElementMacroPersistable, ElementMacroDTO>();
            CreateMap<StereotypesVisualSettingsPersistable, ElementStereotypeVisualSettingsDTO>();
            CreateMap<AssociationVisualSettingsPersistable, AssociationVisualSettingsDTO>();
            CreateMap<AssociationEndVisualSettings, AssociationEndVisualSettingsDTO>();
            CreateMap<AssociationPointerSettings, AssociationPointerSettingsDTO>();
            CreateMap<PathDrawSettings, PathDrawSettingsDTO>();
            CreateMap<TextDrawSettings, TextDrawSettingsDTO>();
            CreateMap<SvgResourceDrawSettings, SvgResourceDrawSettingsDTO>();
            CreateMap<SizeSettings, SizeSettingsDTO>();
            CreateMap<PositionSettings, PositionSettingsDTO>();

            // Designer scripts and target references also use convention-only member matching.
            CreateMap<DesignerScriptPersistable, DesignerScriptDTO>();
            CreateMap<TargetReferencePersistable, TargetReferenceDTO>();
        }
    }
}
