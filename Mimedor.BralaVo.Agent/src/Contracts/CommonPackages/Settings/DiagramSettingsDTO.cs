/*
 * Groups the diagram settings of an element type: where new elements are added, the context menu
 * options, and lists of element and association visual settings. Each AssociationVisualSettingsDTO
 * entry carries its own SpecializationType, so the list can hold several line styles side by side.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class DiagramSettingsDTO
    {
        /// <summary>
        /// This is an enum and the constructor does not reset it, so it keeps its zero value until
        /// Create or the setter gives another.
        /// </summary>
        [DataMember]
        public DiagramAddNewElementsTo AddNewElementsTo { get; set; }
        /// <summary>
        /// A collection of context menu options of which can be performed on the diagrams
        /// </summary>
        [DataMember]
        public List<ContextMenuOptionDTO> ContextMenuOptions { get; set; }

        [DataMember]
        public List<ElementVisualSettingsDTO> ElementVisualSettings { get; set; }

        [DataMember]
        public List<AssociationVisualSettingsDTO> AssociationVisualSettings { get; set; }

        /// <summary>
        /// Leaves the three lists null rather than empty, so code that reads a new instance has to
        /// check them before iterating.
        /// </summary>
        public DiagramSettingsDTO()
        {
            ContextMenuOptions = default;
            ElementVisualSettings = default;
            AssociationVisualSettings = default;
        }

        public static DiagramSettingsDTO Create( DiagramAddNewElementsTo addNewElementsTo, List<ContextMenuOptionDTO> contextMenuOptions, List<ElementVisualSettingsDTO> elementVisualSettings, List<AssociationVisualSettingsDTO> associationVisualSettings)
        {
            return new DiagramSettingsDTO()
            {
                AddNewElementsTo = addNewElementsTo,
                ContextMenuOptions = contextMenuOptions,
                ElementVisualSettings = elementVisualSettings,
                AssociationVisualSettings = associationVisualSettings,
            };
        }
    }
}
