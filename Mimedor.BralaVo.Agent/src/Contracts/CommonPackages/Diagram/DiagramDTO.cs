    /*
     * Holds the same three members as ClassDiagramDTO, a target package Id with association and
     * class visual lists, under its own contract name.
     */
    using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Diagram
{
    [DataContract]
    public class DiagramDTO
    {
        [DataMember]
        public string TargetPackageId { get; set; }
        [DataMember]
        public List<AssociationVisualDTO> AssociationVisuals { get; set; }
        [DataMember]
        public List<ClassVisualDTO> ClassVisuals { get; set; }

        /// <summary>
        /// Association visuals come before class visuals in this parameter list, and both lists are
        /// kept by reference.
        /// </summary>
        public static DiagramDTO Create(string targetPackageId, List<AssociationVisualDTO> associationVisuals, List<ClassVisualDTO> classVisuals)
        {
            var result = new DiagramDTO();
            result.TargetPackageId = targetPackageId;
            result.AssociationVisuals = associationVisuals;
            result.ClassVisuals = classVisuals;
            return result;
        }
    }
}
