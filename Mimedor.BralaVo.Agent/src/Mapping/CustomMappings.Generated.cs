/*
 * Defines an AutoMapper profile whose constructor registers one-way maps from stored records, such
 * as applications, solutions, modules, templates, diagrams and project settings, to the data
 * objects in the agent's contracts. Registration runs once, when AutoMapper creates the profile.
 * Each pair is added either by a direct CreateMap call or by a Configure overload that the static
 * types of two null arguments select. The static Configure overloads take any IProfileExpression,
 * and the constructor passes itself, so every map they build lands in this same profile. Nested
 * members whose types are records are converted through other maps in this profile, so the
 * registered pairs must stay complete as a set.
 */
using System;
using System.Linq.Expressions;
using AutoMapper;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Visual;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Diagram;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using ModuleDependency = Mimedor.BralaVo.Agent.Persistence.Model.Module.ModuleDependency;
using Mimedor.BralaVo.Agent.Contracts.SolutionService;
using Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Contracts.LocalSamplesService;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Agent.Persistence.Model.Configuration;
namespace Mimedor.BralaVo.Agent.Mapping
{
    /// <summary>
    /// Registers every mapping from stored records to service data objects. AutoMapper builds maps
    /// only for the type pairs listed here, by matching member names. A pair that is missing, or a
    /// destination member whose source name differs and has no ForMember, cannot be mapped until it
    /// is added below.
    /// </summary>
    public class CustomMappings : Profile
    {
        /// <summary>
        /// The null arguments passed to Configure are only typed placeholders. Their static types
        /// choose the overload, and no overload reads their values. Each call is the same as
        /// calling CreateMap for that source and destination pair.
        /// </summary>
        public CustomMappings()
        {
            // ApplicationPersistable is mapped to three data objects here and at the lookup call
            // below: ApplicationDTO, ApplicationSettingsDTO and ApplicationLookupDTO. Each has its
            // own rules in its Configure overload, so a change to one leaves the other two as they
            // are.
            Configure(this, null as ApplicationPersistable, null as ApplicationDTO);
            // Registration order within the constructor does not matter for nested types.
            // AutoMapper resolves member maps when the configuration is built, after every
            // CreateMap call here has run.
            Configure(this, null as ApplicationPersistable, null as ApplicationSettingsDTO);
            // No ForMember is given, so any destination member without a same-named source member
            // keeps its default value after mapping.
            this.CreateMap<ApplicationModuleSettingsPersistable, ApplicationModuleSettingsDTO>();
            // An explicit IsRequiredFunction always wins, even when IsRequired is false. Without
            // one, IsRequired true becomes the script "return true" and IsRequired false leaves
            // the field null. For example, a setting with IsRequired true and no function is sent
            // as "return true".
            CreateMap<ModuleSettingPersistable, ModuleSettingDTO>()
                .ForMember(x => x.IsRequiredFunction,
                    o => o.MapFrom(x => x.IsRequiredFunction ?? (x.IsRequired ? "return true" : null)));
            // The same option type is also mapped to ApplicationTemplateSettings_FieldOptionDTO
            // further down. Each destination type needs its own map because AutoMapper picks the
            // map by both source and destination.
            CreateMap<SettingFieldOptionPersistable, ModuleSettingOptionDTO>();
            // Like ApplicationDTO, the lookup object gets TemplateId from the related template's
            // Id rather than from a same-named source member.
            Configure(this, null as ApplicationPersistable, null as ApplicationLookupDTO);
            // The next calls cover project configuration: projects, project types and their
            // definitions, properties and roles, each matched by member names only.
            Configure(this, null as ProjectConfiguration, null as ApplicationProjectDTO);
            Configure(this, null as ProjectType, null as ProjectTypeDTO);
            Configure(this, null as ProjectTypeDefinition, null as ProjectTypeDefinitionDTO);
            // StereotypePropertyDefinitionPersistable has a second overload, which maps to
            // StereotypePropertyDefinitionDTO. The type of the second argument is what selects the
            // ProjectTypePropertyDefinitionDTO overload here.
            Configure(this, null as StereotypePropertyDefinitionPersistable, null as ProjectTypePropertyDefinitionDTO);
            Configure(this, null as ProjectTypeProperty, null as ProjectTypePropertyDTO);
            Configure(this, null as RoleConfig, null as ProjectRolesDTO);
            Configure(this, null as ApplicationMetadataLocation, null as ApplicationMetadataDTO);
            // The type is qualified because the imported Contracts.CommonPackages.Diagram
            // namespace would otherwise clash with the bare name Diagram.
            Configure(this, null as Persistence.Diagram, null as DiagramDTO);
            // Diagram visuals are listed pair by pair, and a member of a record type inside a
            // diagram needs its own map to be converted.
            Configure(this, null as AssociationVisualPersistable, null as AssociationVisualDTO);
            // The source and destination names differ here, so this pair has to be listed
            // explicitly. Naming conventions would not pair them.
            Configure(this, null as ElementVisualPersistable, null as ClassVisualDTO);
            // Size and Point are matched by member names. Any mapped object with members of these
            // record types has those members converted through these two maps.
            Configure(this, null as Size, null as SizeDTO);
            Configure(this, null as Point, null as PointDTO);
            Configure(this, null as ApplicationTemplateDetails, null as ApplicationTemplateDetailsDTO);
            // These three maps, and the installation settings map after them, cover the
            // ApplicationTemplateDetails_ component types, so members of those types inside a
            // mapped object can be converted.
            CreateMap<ApplicationTemplateDetails_ComponentGroup, ApplicationTemplateDetails_ComponentGroupDTO>();
            CreateMap<ApplicationTemplateDetails_Component, ApplicationTemplateDetails_ComponentDTO>();
            CreateMap<ApplicationTemplateDetails_ComponentModule, ApplicationTemplateDetails_ModuleDTO>();
            // Both this component module type and ModuleInstallationSettings, mapped further down,
            // produce InstalledModuleInstallationSettingsDTO. A change to that data object affects
            // both maps.
            CreateMap<ApplicationTemplateDetails_ComponentModule_InstallationSettings, InstalledModuleInstallationSettingsDTO>();
            // The destination here is ModuleDto, a different type from the ModuleIdentifierDTO
            // produced from InstalledModule below.
            CreateMap<ApplicationTemplateDetails_Module, ModuleDto>();
            CreateMap<ApplicationTemplateDefaults, ApplicationTemplateDefaultsDTO>();
            CreateMap<ApplicationTemplate_ComponentDependency, ApplicationTemplateDetails_ComponentDependencyDTO>();
            CreateMap<SettingsGroupPersistable, ApplicationTemplateSettings_GroupDTO>();
            CreateMap<SettingFieldPersistable, ApplicationTemplateSettings_FieldDTO>();
            CreateMap<SettingFieldOptionPersistable, ApplicationTemplateSettings_FieldOptionDTO>();
            // The destination Id is filled from ModuleId. Convention matching alone would look for
            // a source member named Id.
            this.CreateMap<InstalledModule, ModuleIdentifierDTO>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(x => x.ModuleId));
            // Sample search results are matched by member names only, with no renamed members.
            CreateMap<SampleSearchResult, SampleSearchResultDTO>();
            Configure(this, null as ApplicationTemplateSearchResult, null as ApplicationTemplateSearchResultDTO);
            // One stored module configuration feeds three different data objects, here and on the
            // next Configure calls. Members added to the source only show up in each destination
            // whose member names match.
            Configure(this, null as ModuleConfigurationPersistable, null as ExtractedPackageDetailsDTO);
            // ModuleDependency resolves to the Persistence.Model.Module type through the using
            // alias at the top of the file.
            Configure(this, null as ModuleDependency, null as ExtractedPackageDependencyDTO);
            Configure(this, null as ModuleConfigurationPersistable, null as InstalledPackageDetailsDTO);
            Configure(this, null as ModuleDependency, null as InstalledPackageDetailsDependencyDTO);
            Configure(this, null as ModuleConfigurationPersistable, null as InstalledModuleSearchResultDTO);
            CreateMap<ModuleInstallationSettings, InstalledModuleInstallationSettingsDTO>();
            // Designer records become modeler models by member names alone.
            Configure(this, null as ApplicationDesignerPersistable, null as ModelerModelDTO);
            // SolutionPersistable feeds four data objects. Only SolutionDTO adds a rule, for
            // LastUsedApplicationTemplateId, while the home screen, create and update objects take
            // matching names only.
            Configure(this, null as SolutionPersistable, null as HomeScreenSolutionDetailsDTO);
            Configure(this, null as SolutionPersistable, null as SolutionDTO);
            Configure(this, null as SolutionPersistable, null as SolutionCreateDTO);
            Configure(this, null as SolutionPersistable, null as SolutionUpdateDTO);
        }

        /// <summary>
        /// Each Configure overload returns the mapping expression, so a caller can chain further
        /// ForMember rules onto the same map.
        /// </summary>
        public static IMappingExpression<SolutionPersistable, HomeScreenSolutionDetailsDTO> Configure(IProfileExpression cfg, SolutionPersistable sourceType, HomeScreenSolutionDetailsDTO destinationType)
        {
            // Matches members by name. A home screen member with no same-named member on the
            // solution record keeps its default.
            return cfg.CreateMap<SolutionPersistable, HomeScreenSolutionDetailsDTO>();
        }

        public static IMappingExpression<ApplicationPersistable, ApplicationLookupDTO> Configure(IProfileExpression cfg, ApplicationPersistable sourceType, ApplicationLookupDTO destinationType)
        {
            // The lambda is an expression, so AutoMapper guards the member chain. An application
            // with no ApplicationTemplate gets a default TemplateId instead of a
            // NullReferenceException.
            return cfg.CreateMap<ApplicationPersistable, ApplicationLookupDTO>()
                .ForMember(x => x.TemplateId, o => o.MapFrom(x => x.ApplicationTemplate.Id));
        }

        /// <summary>
        /// Flattens the related last used template to its Id.
        /// </summary>
        public static IMappingExpression<SolutionPersistable, SolutionDTO> Configure(IProfileExpression cfg, SolutionPersistable sourceType, SolutionDTO destinationType)
        {
            // Because MapFrom takes an expression, a solution with no LastUsedApplicationTemplate
            // gives LastUsedApplicationTemplateId the default of its type instead of throwing.
            return cfg.CreateMap<SolutionPersistable, SolutionDTO>()
                .ForMember(x => x.LastUsedApplicationTemplateId, x => x.MapFrom(m => m.LastUsedApplicationTemplate.Id));
        }

        /// <summary>
        /// Maps a stored solution into the create object by member names only. No member is
        /// renamed.
        /// </summary>
        public static IMappingExpression<SolutionPersistable, SolutionCreateDTO> Configure(IProfileExpression cfg, SolutionPersistable sourceType, SolutionCreateDTO destinationType)
        {
            return cfg.CreateMap<SolutionPersistable, SolutionCreateDTO>();
        }

        /// <summary>
        /// Maps a stored solution into the update object by member names only, the same way as the
        /// create object.
        /// </summary>
        public static IMappingExpression<SolutionPersistable, SolutionUpdateDTO> Configure(IProfileExpression cfg, SolutionPersistable sourceType, SolutionUpdateDTO destinationType)
        {
            return cfg.CreateMap<SolutionPersistable, SolutionUpdateDTO>();
        }


        /// <summary>
        /// Maps by member names, and the returned expression is available for further rules.
        /// </summary>
        public static IMappingExpression<ApplicationDesignerPersistable, ModelerModelDTO> Configure(IProfileExpression cfg, ApplicationDesignerPersistable sourceType, ModelerModelDTO destinationType)
        {
            return cfg.CreateMap<ApplicationDesignerPersistable, ModelerModelDTO>();
        }

        /// <summary>
        /// Unlike the dependency maps, no member is renamed here. Name matching alone fills the
        /// extracted package details.
        /// </summary>
        public static IMappingExpression<ModuleConfigurationPersistable, ExtractedPackageDetailsDTO> Configure(IProfileExpression cfg, ModuleConfigurationPersistable sourceType, ExtractedPackageDetailsDTO destinationType)
        {
            return cfg.CreateMap<ModuleConfigurationPersistable, ExtractedPackageDetailsDTO>();
        }

        public static IMappingExpression<ModuleDependency, ExtractedPackageDependencyDTO> Configure(IProfileExpression cfg, ModuleDependency sourceType, ExtractedPackageDependencyDTO destinationType)
        {
            // The dependency's ModuleId and VersionSpec are renamed into the package terms
            // PackageId and Version. For example, a dependency with ModuleId "A" and VersionSpec
            // "B" gives PackageId "A" and Version "B".
            return cfg.CreateMap<ModuleDependency, ExtractedPackageDependencyDTO>()
                .ForMember(dest => dest.PackageId, opt => opt.MapFrom(x => x.ModuleId))
                .ForMember(dest => dest.Version, opt => opt.MapFrom(x => x.VersionSpec));
        }

        /// <summary>
        /// Maps the installed form of the same module record by member names only, like the
        /// extracted form above.
        /// </summary>
        public static IMappingExpression<ModuleConfigurationPersistable, InstalledPackageDetailsDTO> Configure(IProfileExpression cfg, ModuleConfigurationPersistable sourceType, InstalledPackageDetailsDTO destinationType)
        {
            return cfg.CreateMap<ModuleConfigurationPersistable, InstalledPackageDetailsDTO>();
        }

        public static IMappingExpression<ModuleDependency, InstalledPackageDetailsDependencyDTO> Configure(IProfileExpression cfg, ModuleDependency sourceType, InstalledPackageDetailsDependencyDTO destinationType)
        {
            // These are the same two renames as in the extracted dependency map. Each destination
            // type needs its own ForMember rules, so a rename added to one must be repeated in the
            // other.
            return cfg.CreateMap<ModuleDependency, InstalledPackageDetailsDependencyDTO>()
                .ForMember(dest => dest.PackageId, opt => opt.MapFrom(x => x.ModuleId))
                .ForMember(dest => dest.Version, opt => opt.MapFrom(x => x.VersionSpec));
        }

        /// <summary>
        /// A third destination for the module record, matched by names only.
        /// </summary>
        public static IMappingExpression<ModuleConfigurationPersistable, InstalledModuleSearchResultDTO> Configure(IProfileExpression cfg, ModuleConfigurationPersistable sourceType, InstalledModuleSearchResultDTO destinationType)
        {
            return cfg.CreateMap<ModuleConfigurationPersistable, InstalledModuleSearchResultDTO>();
        }

        public static IMappingExpression<ApplicationTemplateDetails, ApplicationTemplateDetailsDTO> Configure(IProfileExpression cfg, ApplicationTemplateDetails sourceType, ApplicationTemplateDetailsDTO destinationType)
        {
            // Name comes from DisplayName and FullDescription from LongDescription. These explicit
            // rules take precedence over convention matching for those two members. For example,
            // DisplayName "Sample" gives Name "Sample".
            return cfg.CreateMap<ApplicationTemplateDetails, ApplicationTemplateDetailsDTO>()
                .ForMember(x => x.Name, o => o.MapFrom(x => x.DisplayName))
                .ForMember(x => x.FullDescription, o => o.MapFrom(x => x.LongDescription));
        }

        public static IMappingExpression<ApplicationTemplateSearchResult, ApplicationTemplateSearchResultDTO> Configure(IProfileExpression cfg, ApplicationTemplateSearchResult sourceType, ApplicationTemplateSearchResultDTO destinationType)
        {
            // Template search results are matched by member names only.
            return cfg.CreateMap<ApplicationTemplateSearchResult, ApplicationTemplateSearchResultDTO>();
        }

        /// <summary>
        /// Builds the stereotype definition map in whatever profile is passed in. It registers
        /// nothing until it is called.
        /// </summary>
        public static IMappingExpression<StereotypeDefinitionPersistable, StereotypeDefinitionDTO> Configure(IProfileExpression cfg, StereotypeDefinitionPersistable sourceType, StereotypeDefinitionDTO destinationType)
        {
            return cfg.CreateMap<StereotypeDefinitionPersistable, StereotypeDefinitionDTO>();
        }

        /// <summary>
        /// This overload shares its source type with the ProjectTypePropertyDefinitionDTO overload.
        /// Overload resolution chooses between them only by the type of the destination argument.
        /// </summary>
        public static IMappingExpression<StereotypePropertyDefinitionPersistable, StereotypePropertyDefinitionDTO> Configure(IProfileExpression cfg, StereotypePropertyDefinitionPersistable sourceType, StereotypePropertyDefinitionDTO destinationType)
        {
            return cfg.CreateMap<StereotypePropertyDefinitionPersistable, StereotypePropertyDefinitionDTO>();
        }

        /// <summary>
        /// Folders are matched by member names. Nothing is added to the profile unless this method
        /// is called.
        /// </summary>
        public static IMappingExpression<Folder, FolderDTO> Configure(IProfileExpression cfg, Folder sourceType, FolderDTO destinationType)
        {
            return cfg.CreateMap<Folder, FolderDTO>();
        }

        /// <summary>
        /// Stereotypes are matched by member names. Nothing is added to the profile unless this
        /// method is called.
        /// </summary>
        public static IMappingExpression<StereotypePersistable, StereotypeDTO> Configure(IProfileExpression cfg, StereotypePersistable sourceType, StereotypeDTO destinationType)
        {
            return cfg.CreateMap<StereotypePersistable, StereotypeDTO>();
        }

        /// <summary>
        /// Stereotype properties are matched by member names. Nothing is added to the profile
        /// unless this method is called.
        /// </summary>
        public static IMappingExpression<StereotypePropertyPersistable, StereotypePropertyDTO> Configure(IProfileExpression cfg, StereotypePropertyPersistable sourceType, StereotypePropertyDTO destinationType)
        {
            return cfg.CreateMap<StereotypePropertyPersistable, StereotypePropertyDTO>();
        }

        /// <summary>
        /// The Id rule maps from the same-named source member, so Id ends up as convention matching
        /// would set it.
        /// </summary>
        public static IMappingExpression<ApplicationPersistable, ApplicationSettingsDTO> Configure(IProfileExpression cfg, ApplicationPersistable sourceType, ApplicationSettingsDTO destinationType)
        {
            // Designers and InstalledModules take their values from differently named collections.
            // Their element types must also have maps in this profile, or AutoMapper fails when it
            // maps them.
            return cfg.CreateMap<ApplicationPersistable, ApplicationSettingsDTO>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(x => x.Id))
                .ForMember(dest => dest.Designers, opt => opt.MapFrom(x => x.MetadataLocations))
                .ForMember(dest => dest.InstalledModules, opt => opt.MapFrom(x => x.Modules));
        }

        /// <summary>
        /// Project configuration is matched by member names only.
        /// </summary>
        public static IMappingExpression<ProjectConfiguration, ApplicationProjectDTO> Configure(IProfileExpression cfg, ProjectConfiguration sourceType, ApplicationProjectDTO destinationType)
        {
            return cfg.CreateMap<ProjectConfiguration, ApplicationProjectDTO>();
        }

        /// <summary>
        /// Project types are matched by member names only.
        /// </summary>
        public static IMappingExpression<ProjectType, ProjectTypeDTO> Configure(IProfileExpression cfg, ProjectType sourceType, ProjectTypeDTO destinationType)
        {
            return cfg.CreateMap<ProjectType, ProjectTypeDTO>();
        }

        /// <summary>
        /// Project type properties are matched by member names only.
        /// </summary>
        public static IMappingExpression<ProjectTypeProperty, ProjectTypePropertyDTO> Configure(IProfileExpression cfg, ProjectTypeProperty sourceType, ProjectTypePropertyDTO destinationType)
        {
            return cfg.CreateMap<ProjectTypeProperty, ProjectTypePropertyDTO>();
        }

        /// <summary>
        /// RoleConfig maps to ProjectRolesDTO by member names, even though the two type names
        /// differ.
        /// </summary>
        public static IMappingExpression<RoleConfig, ProjectRolesDTO> Configure(IProfileExpression cfg, RoleConfig sourceType, ProjectRolesDTO destinationType)
        {
            return cfg.CreateMap<RoleConfig, ProjectRolesDTO>();
        }

        /// <summary>
        /// Project type definitions are matched by member names only.
        /// </summary>
        public static IMappingExpression<ProjectTypeDefinition, ProjectTypeDefinitionDTO> Configure(IProfileExpression cfg, ProjectTypeDefinition sourceType, ProjectTypeDefinitionDTO destinationType)
        {
            return cfg.CreateMap<ProjectTypeDefinition, ProjectTypeDefinitionDTO>();
        }

        /// <summary>
        /// The returned expression belongs to the ProjectTypePropertyDefinitionDTO map, so rules
        /// chained on it do not affect the StereotypePropertyDefinitionDTO map.
        /// </summary>
        public static IMappingExpression<StereotypePropertyDefinitionPersistable, ProjectTypePropertyDefinitionDTO> Configure(IProfileExpression cfg, StereotypePropertyDefinitionPersistable sourceType, ProjectTypePropertyDefinitionDTO destinationType)
        {
            return cfg.CreateMap<StereotypePropertyDefinitionPersistable, ProjectTypePropertyDefinitionDTO>();
        }

        /// <summary>
        /// The source is written as Persistence.Diagram for the same name clash noted in the
        /// constructor.
        /// </summary>
        public static IMappingExpression<Persistence.Diagram, DiagramDTO> Configure(IProfileExpression cfg, Persistence.Diagram sourceType, DiagramDTO destinationType)
        {
            return cfg.CreateMap<Persistence.Diagram, DiagramDTO>();
        }

        /// <summary>
        /// Association visuals are matched by member names only.
        /// </summary>
        public static IMappingExpression<AssociationVisualPersistable, AssociationVisualDTO> Configure(IProfileExpression cfg, AssociationVisualPersistable sourceType, AssociationVisualDTO destinationType)
        {
            return cfg.CreateMap<AssociationVisualPersistable, AssociationVisualDTO>();
        }

        /// <summary>
        /// Only members whose names match on both types are filled. Nothing renames element members
        /// to class members.
        /// </summary>
        public static IMappingExpression<ElementVisualPersistable, ClassVisualDTO> Configure(IProfileExpression cfg, ElementVisualPersistable sourceType, ClassVisualDTO destinationType)
        {
            return cfg.CreateMap<ElementVisualPersistable, ClassVisualDTO>();
        }

        /// <summary>
        /// Size is matched by member names only.
        /// </summary>
        public static IMappingExpression<Size, SizeDTO> Configure(IProfileExpression cfg, Size sourceType, SizeDTO destinationType)
        {
            return cfg.CreateMap<Size, SizeDTO>();
        }

        /// <summary>
        /// Point is matched by member names only.
        /// </summary>
        public static IMappingExpression<Point, PointDTO> Configure(IProfileExpression cfg, Point sourceType, PointDTO destinationType)
        {
            return cfg.CreateMap<Point, PointDTO>();
        }

        /// <summary>
        /// Uses the same TemplateId rule as the lookup overload. An application without a template
        /// gets the default of TemplateId's type.
        /// </summary>
        public static IMappingExpression<ApplicationPersistable, ApplicationDTO> Configure(IProfileExpression cfg, ApplicationPersistable sourceType, ApplicationDTO destinationType)
        {
            return cfg.CreateMap<ApplicationPersistable, ApplicationDTO>()
                .ForMember(x => x.TemplateId, o => o.MapFrom(x => x.ApplicationTemplate.Id));
        }

        /// <summary>
        /// Metadata locations are matched by member names only.
        /// </summary>
        public static IMappingExpression<ApplicationMetadataLocation, ApplicationMetadataDTO> Configure(IProfileExpression cfg, ApplicationMetadataLocation sourceType, ApplicationMetadataDTO destinationType)
        {
            return cfg.CreateMap<ApplicationMetadataLocation, ApplicationMetadataDTO>();
        }

        /// <summary>
        /// Returns its argument unchanged. T is inferred from the argument, so no conversion or
        /// copy takes place.
        /// </summary>
        public static T Convert<T>(T value) => value;
    }
}
