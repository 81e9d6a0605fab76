/*
 * Holds a template package's raw bytes with the version they belong to.
 */
namespace Mimedor.BralaVo.Packaging.Api
{
    public class ApplicationTemplateFile
    {
        public string Version { get; set; }
        public byte[] Contents { get; set; }
    }
}
