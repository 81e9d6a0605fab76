/*
 * Holds the editable configuration of an application: identity, description, paths, icon, naming
 * convention, designer metadata locations, module setting groups and installed modules.
 * IApplicationService.GetConfiguration returns it. UpdateConfiguration takes it back together with
 * rename options and returns an ApplicationSettingsSavedResultDTO. Designers reuse
 * ApplicationMetadataDTO, and each ApplicationModuleSettingsDTO in turn holds ModuleSettingDTO
 * entries, so one object carries the whole settings tree.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Common.Types;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
    {
    [DataContract]
    public class ApplicationSettingsDTO
    {
        /// <summary>
        /// IconType and MetadataNamingConvention are not assigned here and keep their type
        /// defaults.
        /// </summary>
        public ApplicationSettingsDTO()
        {
            Id = null;
            Name = null;
            Description = null;
            DirectoryPath = null;
            AbsolutePath = null;
            RelativeLocation = null;
            Icon = null;
            Designers = null;
            ModuleSettingGroups = null;
            InstalledModules = null;
        }

        public static ApplicationSettingsDTO Create(
            string id, 
            string name, 
            string description,
            string directoryPath, 
            string absolutePath, 
            string relativeLocation, 
            IconType? iconType,
            string icon,
            MetadataNamingConvention metadataNamingConvention,
            List<ApplicationMetadataDTO> designers, 
            List<ApplicationModuleSettingsDTO> moduleSettingGroups, 
            List<ModuleIdentifierDTO> installedModules)
        {
            // Target-typed new creates an ApplicationSettingsDTO. The three lists are stored by
            // reference, so edits made to them through the DTO reach the caller's lists.
            return new()
            {
                Id = id,
                Name = name,
                Description = description,
                DirectoryPath = directoryPath,
                AbsolutePath = absolutePath,
                RelativeLocation = relativeLocation,
                IconType = iconType,
                Icon = icon,
                MetadataNamingConvention = metadataNamingConvention,
                Designers = designers,
                ModuleSettingGroups = moduleSettingGroups,
                InstalledModules = installedModules,
            };
        }

        [DataMember]
        public string Id { set; get; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string DirectoryPath { get; set; }
        [DataMember]
        public string AbsolutePath { get; set; }
        [DataMember]
        public string RelativeLocation { set; get; }

        /// <summary>
        /// Nullable, so the absence of an icon type can be sent apart from any real value.
        /// </summary>
        [DataMember]
        public IconType? IconType { get; set; }

        [DataMember]
        public string Icon { get; set; }

        [DataMember]
        public MetadataNamingConvention MetadataNamingConvention { get; set; }

        [DataMember]
        public List<ApplicationMetadataDTO> Designers { set; get; }
        [DataMember]
        public List<ApplicationModuleSettingsDTO> ModuleSettingGroups { set; get; }
        [DataMember]
        public List<ModuleIdentifierDTO> InstalledModules { set; get; }
    }
}
