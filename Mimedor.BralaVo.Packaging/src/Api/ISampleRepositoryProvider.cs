/*
 * Returns the sample repository for a given address string.
 */
namespace Mimedor.BralaVo.Packaging.Api
{
    public interface ISampleRepositoryProvider
    {
        ISampleRepository Resolve(string address);
    }
}
