    /*
     * Serializable record of one drawn association: its Id, the Ids of its source and target ends,
     * a preferred target point, a list of fixed points and a stacking ZIndex. Create copies each
     * argument straight onto the matching property.
     */
    using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Diagram
{
    [DataContract]
    public class AssociationVisualDTO
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public PointDTO TargetPrefPoint { get; set; }
        [DataMember]
        public System.Collections.Generic.List<PointDTO> FixedPoints { get; set; }
        [DataMember]
        public int ZIndex { get; set; }
        [DataMember]
        public string SourceId { get; set; }
        [DataMember]
        public string TargetId { get; set; }

        /// <summary>
        /// The fixedPoints list is stored by reference, so later changes to the caller's list also
        /// show up in this object.
        /// </summary>
        public static AssociationVisualDTO Create(string id, PointDTO targetPrefPoint, System.Collections.Generic.List<PointDTO> fixedPoints, int zIndex, string sourceId, string targetId)
        {
            var result = new AssociationVisualDTO();
            result.Id = id;
            result.TargetPrefPoint = targetPrefPoint;
            result.FixedPoints = fixedPoints;
            result.ZIndex = zIndex;
            result.SourceId = sourceId;
            result.TargetId = targetId;
            return result;
        }
    }
}
