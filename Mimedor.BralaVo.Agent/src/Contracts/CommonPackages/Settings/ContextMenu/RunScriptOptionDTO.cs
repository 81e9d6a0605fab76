    /*
     * Context menu entry that carries a script to run: a list of dependency references, a
     * reference to a script, and the script text itself, added to the inherited menu members.
     * Create sets every base member and then these three exactly as passed, so the reference, the
     * inline text or both may be null.
     */
    using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using System.Collections.Generic;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu
{
    [DataContract]
    public class RunScriptOptionDTO : ContextMenuOptionDTO
    {
        /// <summary>
        /// The dependency list uses TargetReferenceDTO elements and is stored by reference.
        /// </summary>
        [DataMember]
        public List<TargetReferenceDTO> Dependencies { get; set; }
        [DataMember]
        public TargetReferenceDTO ScriptReference { get; set; }
        /// <summary>
        /// Inline script text kept as a string; this class neither parses nor runs it.
        /// </summary>
        [DataMember]
        public string Script { get; set; }

        public static RunScriptOptionDTO Create(ContextMenuOptionType type, int group, int order, string text, string shortcut, string macShortcut, bool triggerOnDoubleClick, IconDTO icon, string isOptionVisibleFunction, bool hasTopDivider, bool hasBottomDivider, List<ContextMenuOptionDTO> subMenuOptions, List<TargetReferenceDTO> dependencies, TargetReferenceDTO scriptReference, string script)
        {
            var result = new RunScriptOptionDTO();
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
            result.Dependencies = dependencies;
            result.ScriptReference = scriptReference;
            result.Script = script;
            return result;
        }
    }
}
