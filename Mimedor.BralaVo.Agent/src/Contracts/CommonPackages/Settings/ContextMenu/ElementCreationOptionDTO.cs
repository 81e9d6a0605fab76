    /*
     * Context menu entry that creates an element. It adds to ContextMenuOptionDTO the
     * specialization type by name and Id, a default name for the new element, and whether more
     * than one may be created. Create assigns the twelve inherited members and then these four,
     * returning a fully populated option.
     */
    using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using System.Collections.Generic;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu
{
    [DataContract]
    public class ElementCreationOptionDTO : ContextMenuOptionDTO
    {
        [DataMember]
        public string SpecializationType { get; set; }
        [DataMember]
        public string SpecializationTypeId { get; set; }
        [DataMember]
        public string DefaultName { get; set; }
        [DataMember]
        public bool AllowMultiple { get; set; }

        /// <summary>
        /// Uses the same sixteen parameters as AssociationCreationOptionDTO.Create, minus the two
        /// end defaults. A member later added to the base class stays at its default here unless
        /// this method also assigns it.
        /// </summary>
        public static ElementCreationOptionDTO Create(ContextMenuOptionType type, int group, int order, string text, string shortcut, string macShortcut, bool triggerOnDoubleClick, IconDTO icon, string isOptionVisibleFunction, bool hasTopDivider, bool hasBottomDivider, List<ContextMenuOptionDTO> subMenuOptions, string specializationType, string specializationTypeId, string defaultName, bool allowMultiple)
        {
            var result = new ElementCreationOptionDTO();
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
            result.DefaultName = defaultName;
            result.AllowMultiple = allowMultiple;
            return result;
        }
    }
}
