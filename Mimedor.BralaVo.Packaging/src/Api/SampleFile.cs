/*
 * Holds a sample file's bytes and its name.
 */
namespace Mimedor.BralaVo.Packaging.Api
{
    public class SampleFile
    {
        public byte[] Contents { get; set; }
        public string Name { get; set; }
    }
}
