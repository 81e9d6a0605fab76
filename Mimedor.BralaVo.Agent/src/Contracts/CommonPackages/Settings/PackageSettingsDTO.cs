/*
 * Describes one package type as a serializable data contract. It holds its specialization
 * identity, comment, default name and icon, a sort option for children, accepted child types with
 * their order, context menu options, required package identifiers, macros, and settings for child
 * elements. Create sets all eleven properties, while the constructor resets nine and leaves
 * SortChildren and AcceptedChildren at their type defaults.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class PackageSettingsDTO
    {
        public PackageSettingsDTO()
        {
            SpecializationType = default;
            SpecializationTypeId = default;
            Comment = default;
            DefaultName = default;
            Icon = default;
            ContextMenuOptions = default;
            RequiredPackages = default;
            Macros = default;
            ChildElementSettings = default;
        }

        /// <summary>
        /// Copies each argument without checks. A null sortChildren stays null on the property, and
        /// every list is stored by the reference the caller passed.
        /// </summary>
        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PackageSettingsDTO Create(string specializationType, string specializationTypeId, string comment, string defaultName, Mimedor.BralaVo.Agent.Contracts.CommonPackages.IconDTO icon, Mimedor.BralaVo.Agent.Persistence.Model.Common.SortChildrenOptions? sortChildren, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TypeOrderDTO> acceptedChildren, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu.ContextMenuOptionDTO> contextMenuOptions, List<string> requiredPackages, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ElementMacroDTO> macros, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ElementSettingsDTO> childElementSettings)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PackageSettingsDTO()
            {
                SpecializationType = specializationType,
                SpecializationTypeId = specializationTypeId,
                Comment = comment,
                DefaultName = defaultName,
                Icon = icon,
                SortChildren = sortChildren,
                AcceptedChildren = acceptedChildren,
                ContextMenuOptions = contextMenuOptions,
                RequiredPackages = requiredPackages,
                Macros = macros,
                ChildElementSettings = childElementSettings,
            };
        }

        [DataMember]
        public string SpecializationType { get; set; }

        [DataMember]
        public string SpecializationTypeId { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public string DefaultName { get; set; }

        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.IconDTO Icon { get; set; }

        /// <summary>
        /// Nullable, so null stays distinct from any defined option value, and a constructed
        /// instance reads null here.
        /// </summary>
        [DataMember]
        public Mimedor.BralaVo.Agent.Persistence.Model.Common.SortChildrenOptions? SortChildren { get; set; }

        /// <summary>
        /// Each TypeOrderDTO carries an Order number, a type name and id, and an AllowMultiple
        /// flag. This list itself is not sorted by them.
        /// </summary>
        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TypeOrderDTO> AcceptedChildren { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu.ContextMenuOptionDTO> ContextMenuOptions { get; set; }

        /// <summary>
        /// Plain strings; nothing here checks them against other packages.
        /// </summary>
        [DataMember]
        public List<string> RequiredPackages { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ElementMacroDTO> Macros { get; set; }

        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ElementSettingsDTO> ChildElementSettings { get; set; }
    }
}
