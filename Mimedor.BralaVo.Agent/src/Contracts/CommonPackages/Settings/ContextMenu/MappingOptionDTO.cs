    /*
     * Context menu entry tied to a mapping type, identified by MappingType and MappingTypeId on
     * top of the inherited menu members. Create assigns the twelve base members first and then the
     * two mapping ones, keeping the submenu list by reference.
     */
    using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using System.Collections.Generic;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu
{
    [DataContract]
    public class MappingOptionDTO : ContextMenuOptionDTO
    {
        /// <summary>
        /// Uses the same name-and-Id pair as AdvancedMappingSettingsDTO and
        /// ElementToElementMappedEndSourceDTO.
        /// </summary>
        [DataMember]
        public string MappingType { get; set; }
        [DataMember]
        public string MappingTypeId { get; set; }

        /// <summary>
        /// The two trailing string arguments are the name and then the Id; both are strings, so
        /// swapping them still compiles.
        /// </summary>
        public static MappingOptionDTO Create(ContextMenuOptionType type, int group, int order, string text, string shortcut, string macShortcut, bool triggerOnDoubleClick, IconDTO icon, string isOptionVisibleFunction, bool hasTopDivider, bool hasBottomDivider, List<ContextMenuOptionDTO> subMenuOptions, string mappingType, string mappingTypeId)
        {
            var result = new MappingOptionDTO();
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
            result.MappingType = mappingType;
            result.MappingTypeId = mappingTypeId;
            return result;
        }
    }
}
