/*
 * Supplies the template outputs as an array to be generated.
 */
namespace Mimedor.SoftwareFactory.Engine;

public interface ITemplateOutputProvider
{
    ITemplateOutput[] GetTemplateOutputs();
}
