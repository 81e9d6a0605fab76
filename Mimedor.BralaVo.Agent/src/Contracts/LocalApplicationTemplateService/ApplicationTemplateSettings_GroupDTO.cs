/*
 * Data contract grouping settings fields under an id, title, module string and IconDTO. Settings
 * holds the ApplicationTemplateSettings_FieldDTO entries of the group. Create assigns all five
 * members, and the parameterless constructor leaves them null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{
    [DataContract]
    public class ApplicationTemplateSettings_GroupDTO
    {
        public ApplicationTemplateSettings_GroupDTO()
        {
            this.Id = null;
            this.Title = null;
            this.Module = null;
            this.Icon = null;
            this.Settings = null;
        }

        /// <summary>
        /// The settings list is stored as passed, so a null list stays null and a caller's later
        /// edits to it appear in the group.
        /// </summary>
        public static ApplicationTemplateSettings_GroupDTO Create(string id, string title, string module, IconDTO icon, List<ApplicationTemplateSettings_FieldDTO> settings)
        {
            return new ApplicationTemplateSettings_GroupDTO
            {
                Id = id,
                Title = title,
                Module = module,
                Icon = icon,
                Settings = settings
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
        public List<ApplicationTemplateSettings_FieldDTO> Settings { get; set; }

    }
}
