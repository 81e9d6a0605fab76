    /*
     * Describes one class shape on a diagram as a data contract: its position, size, stacking
     * order and an optional auto-resize flag, all filled by Create.
     */
    using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Diagram
{
    [DataContract]
    public class ClassVisualDTO
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public PointDTO Position { get; set; }
        [DataMember]
        public SizeDTO Size { get; set; }
        [DataMember]
        public int ZIndex { get; set; }
        /// <summary>
        /// Nullable, so a missing setting (null) stays distinct from an explicit false.
        /// </summary>
        [DataMember]
        public bool? AutoResizeEnabled { get; set; }

        public static ClassVisualDTO Create(string id, PointDTO position, SizeDTO size, int zIndex, bool? autoResizeEnabled)
        {
            var result = new ClassVisualDTO();
            result.Id = id;
            result.Position = position;
            result.Size = size;
            result.ZIndex = zIndex;
            result.AutoResizeEnabled = autoResizeEnabled;
            return result;
        }
    }
}
