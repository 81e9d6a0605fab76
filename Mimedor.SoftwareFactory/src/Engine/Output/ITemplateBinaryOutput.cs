/*
 * Produces a template's generated output as a byte array.
 */
namespace Mimedor.SoftwareFactory.Engine.Output
{
    public interface ITemplateBinaryOutput
    {
        byte[] GenerateBinary();
    }
}
