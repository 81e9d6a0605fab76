/*
 * Returns the template repository for a given address string.
 */
namespace Mimedor.BralaVo.Packaging.Api
{
    public interface IApplicationTemplateRepositoryProvider
    {
        IApplicationTemplateRepository Resolve(string address);
    }
}
