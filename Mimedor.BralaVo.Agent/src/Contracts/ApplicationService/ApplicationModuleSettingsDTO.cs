/*
 * Groups the settings one module contributes to an application under an id, title and icon.
 * ApplicationSettingsDTO carries a list of these groups, and
 * IApplicationService.UpdateModuleSettings accepts one group for a given application id.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
{
    [DataContract]
    public class ApplicationModuleSettingsDTO
    {
        public ApplicationModuleSettingsDTO()
        {
            Id = null;
            Title = null;
            Module = null;
            Icon = null;
            Settings = null;
        }

        /// <summary>
        /// The settings list is assigned as given, so the group and the caller share the same list.
        /// </summary>
        public static ApplicationModuleSettingsDTO Create(string id, string title, string module, IconDTO icon,
            List<ModuleSettingDTO> settings)
        {
            return new ApplicationModuleSettingsDTO
            {
                Id = id,
                Title = title,
                Module = module,
                Icon = icon,
                Settings = settings,
            };
        }

        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Module { get; set; }
        [DataMember]
        public IconDTO Icon { get; set; }
        [DataMember]
        public List<ModuleSettingDTO> Settings { get; set; }
    }
}
