/*
 * Holds a downloaded module package's bytes and their version.
 */
namespace Mimedor.BralaVo.Packaging.Api
{
    public class ModuleFile
    {
        public byte[] File { get; set; }
        public string Version { get; set; }
    }
}
