    /*
     * Integer height and width as a data contract. Create takes height first: Create(40, 120)
     * gives Height 40 and Width 120, not the reverse.
     */
    using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Diagram
{
    [DataContract]
    public class SizeDTO
    {
        [DataMember]
        public int Height { get; set; }
        [DataMember]
        public int Width { get; set; }

        public static SizeDTO Create(int height, int width)
        {
            var result = new SizeDTO();
            result.Height = height;
            result.Width = width;
            return result;
        }
    }
}
