/*
 * Describes a configured asset repository: its addresses, name, context, and built-in and
 * file-based flags.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Packaging.Services
{
    public interface IAssetRepository
    {
        string Address { get; }
        string FullAddress { get; }
        string Name { get; }
        RepositoryContext Context { get; }
        bool IsBuiltIn { get; }
        bool IsFileBased { get; }
    }
}
