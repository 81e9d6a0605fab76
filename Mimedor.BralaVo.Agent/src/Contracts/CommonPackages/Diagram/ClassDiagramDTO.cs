    /*
     * Groups the class and association visuals of one diagram under a target package Id for
     * serialization; Create assigns the three values as given, and nulls or empty lists pass
     * through unchanged.
     */
    using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Diagram
{
    [DataContract]
    public class ClassDiagramDTO
    {
        [DataMember]
        public string TargetPackageId { get; set; }
        [DataMember]
        public System.Collections.Generic.List<ClassVisualDTO> ClassVisuals { get; set; }
        [DataMember]
        public System.Collections.Generic.List<AssociationVisualDTO> AssociationVisuals { get; set; }

        /// <summary>
        /// Takes class visuals before association visuals, the reverse of DiagramDTO.Create;
        /// because the two list types differ, swapping them is a compile error.
        /// </summary>
        public static ClassDiagramDTO Create(string targetPackageId, System.Collections.Generic.List<ClassVisualDTO> classVisuals, System.Collections.Generic.List<AssociationVisualDTO> associationVisuals)
        {
            var result = new ClassDiagramDTO();
            result.TargetPackageId = targetPackageId;
            result.ClassVisuals = classVisuals;
            result.AssociationVisuals = associationVisuals;
            return result;
        }
    }
}
