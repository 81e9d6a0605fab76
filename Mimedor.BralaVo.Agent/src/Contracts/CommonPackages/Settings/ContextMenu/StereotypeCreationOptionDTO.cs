    /*
     * Context menu entry that creates a stereotype. It adds a specialization type by name and Id
     * and an AllowMultiple flag to the inherited menu members, and unlike ElementCreationOptionDTO
     * it has no DefaultName. Create fills the twelve base members and then these three.
     */
    using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using System.Collections.Generic;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu
{
    [DataContract]
    public class StereotypeCreationOptionDTO : ContextMenuOptionDTO
    {
        /// <summary>
        /// The specialization name and Id are kept as two independent strings, and nothing here
        /// keeps them consistent.
        /// </summary>
        [DataMember]
        public string SpecializationType { get; set; }
        [DataMember]
        public string SpecializationTypeId { get; set; }
        [DataMember]
        public bool AllowMultiple { get; set; }

        /// <summary>
        /// The parameter list is the base Create list plus specializationType, specializationTypeId
        /// and allowMultiple, in that order; a null subMenuOptions or icon is stored as null.
        /// </summary>
        public static StereotypeCreationOptionDTO Create(ContextMenuOptionType type, int group, int order, string text, string shortcut, string macShortcut, bool triggerOnDoubleClick, IconDTO icon, string isOptionVisibleFunction, bool hasTopDivider, bool hasBottomDivider, List<ContextMenuOptionDTO> subMenuOptions, string specializationType, string specializationTypeId, bool allowMultiple)
        {
            var result = new StereotypeCreationOptionDTO();
            result.Type = type;
            result.Group = group;
            result.Order = order;
            result.Text = text;
            result.Shortcut = shortcut;
            result.MacShortcut = macShortcut;
            result.TriggerOnDoubleClick = triggerOnDoubleClick;
            result.Icon = icon;
            result.IsOptionVisibleFunction = isOptionVisibleFunction;
            result.HasTopDivider = hasTopDivider;
            result.HasBottomDivider = hasBottomDivider;
            result.SubMenuOptions = subMenuOptions;
            result.SpecializationType = specializationType;
            result.SpecializationTypeId = specializationTypeId;
            result.AllowMultiple = allowMultiple;
            return result;
        }
    }
}
