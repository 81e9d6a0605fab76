    /*
     * Integer X and Y coordinates as a data contract, used by the diagram visuals; for example,
     * Create(3, 4) yields X 3 and Y 4.
     */
    using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Diagram
{
    [DataContract]
    public class PointDTO
    {
        [DataMember]
        public int X { get; set; }
        [DataMember]
        public int Y { get; set; }

        public static PointDTO Create(int x, int y)
        {
            var result = new PointDTO();
            result.X = x;
            result.Y = y;
            return result;
        }
    }
}
