/*
 * Groups template components under a name, with a selection mode that governs how the group's
 * components may be chosen. It is the element type of a template's ComponentGroups list and holds
 * the component DTOs directly.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{
    [DataContract]
    public class ApplicationTemplateDetails_ComponentGroupDTO
    {
        public ApplicationTemplateDetails_ComponentGroupDTO()
        {
            Name = null;
            Components = null;
        }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The constructor does not set this, so a new instance holds the enum's zero value until
        /// it is assigned.
        /// </summary>
        [DataMember]
        public ComponentGroupSelectionMode SelectionMode { get; set; }

        [DataMember]
        public List<ApplicationTemplateDetails_ComponentDTO> Components { get; set; }

        public static ApplicationTemplateDetails_ComponentGroupDTO Create(string name, ComponentGroupSelectionMode selectionMode, List<ApplicationTemplateDetails_ComponentDTO> components)
        {
            return new ApplicationTemplateDetails_ComponentGroupDTO
            {
                Name = name,
                SelectionMode = selectionMode,
                Components = components
            };
        }
    }
}
