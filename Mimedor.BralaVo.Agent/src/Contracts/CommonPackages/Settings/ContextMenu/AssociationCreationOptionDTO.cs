    /*
     * Context menu entry that creates an association. It extends ContextMenuOptionDTO with the
     * specialization to create by name and Id, a default name, whether several may be created, and
     * creation defaults for each end. Create sets every inherited menu member itself instead of
     * calling the base factory, then sets the association members.
     */
    using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using System.Collections.Generic;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu
{
    [DataContract]
    public class AssociationCreationOptionDTO : ContextMenuOptionDTO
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
        /// Target and source ends each take their own AssociationEndCreationDefaultsDTO, and both
        /// are stored exactly as passed.
        /// </summary>
        [DataMember]
        public AssociationEndCreationDefaultsDTO TargetEndDefaults { get; set; }
        [DataMember]
        public AssociationEndCreationDefaultsDTO SourceEndDefaults { get; set; }

        /// <summary>
        /// Parameters follow the base Create order with the six association arguments appended; the
        /// two end-default arguments come target first, then source.
        /// </summary>
        public static AssociationCreationOptionDTO Create(ContextMenuOptionType type, int group, int order, string text, string shortcut, string macShortcut, bool triggerOnDoubleClick, IconDTO icon, string isOptionVisibleFunction, bool hasTopDivider, bool hasBottomDivider, List<ContextMenuOptionDTO> subMenuOptions, string specializationType, string specializationTypeId, string defaultName, bool allowMultiple, AssociationEndCreationDefaultsDTO targetEndDefaults, AssociationEndCreationDefaultsDTO sourceEndDefaults)
        {
            var result = new AssociationCreationOptionDTO();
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
            // Members declared on this class are assigned after the inherited ones, and
            // DataContractSerializer writes base class members before derived ones in any case.
            result.SpecializationType = specializationType;
            result.SpecializationTypeId = specializationTypeId;
            result.DefaultName = defaultName;
            result.AllowMultiple = allowMultiple;
            result.TargetEndDefaults = targetEndDefaults;
            result.SourceEndDefaults = sourceEndDefaults;
            return result;
        }
    }
}
