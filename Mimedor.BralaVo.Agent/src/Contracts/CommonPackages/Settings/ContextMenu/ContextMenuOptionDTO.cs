    /*
     * Base contract for a context menu entry: its option type, group and order, label text,
     * shortcuts for other platforms and for Mac, a double-click trigger, an icon, a visibility
     * function string, divider flags and nested submenu options. The element, association,
     * stereotype, mapping and script option classes derive from it, and each has its own Create
     * that sets all of these members again.
     */
    using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using System.Collections.Generic;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu
{
    [DataContract]
    public class ContextMenuOptionDTO
    {
        [DataMember]
        public ContextMenuOptionType Type { get; set; }
        /// <summary>
        /// Group and Order are plain ints with no range check here.
        /// </summary>
        [DataMember]
        public int Group { get; set; }
        [DataMember]
        public int Order { get; set; }
        [DataMember]
        public string Text { get; set; }
        [DataMember]
        public string Shortcut { get; set; }
        [DataMember]
        public string MacShortcut { get; set; }
        [DataMember]
        public bool TriggerOnDoubleClick { get; set; }
        [DataMember]
        public IconDTO Icon { get; set; }
        /// <summary>
        /// A function kept as a plain string that this class never evaluates.
        /// </summary>
        [DataMember]
        public string IsOptionVisibleFunction { get; set; }
        [DataMember]
        public bool HasTopDivider { get; set; }
        [DataMember]
        public bool HasBottomDivider { get; set; }
        /// <summary>
        /// Child entries are typed as this base class, so submenus can nest to any depth and may
        /// hold any derived option.
        /// </summary>
        [DataMember]
        public List<ContextMenuOptionDTO> SubMenuOptions { get; set; }

        public static ContextMenuOptionDTO Create(ContextMenuOptionType type, int group, int order, string text, string shortcut, string macShortcut, bool triggerOnDoubleClick, IconDTO icon, string isOptionVisibleFunction, bool hasTopDivider, bool hasBottomDivider, List<ContextMenuOptionDTO> subMenuOptions)
        {
            var result = new ContextMenuOptionDTO();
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
            return result;
        }
    }
}
