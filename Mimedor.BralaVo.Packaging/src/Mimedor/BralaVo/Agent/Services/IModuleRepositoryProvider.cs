/*
 * Resolves one module repository by full address, or lists all of them.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Packaging.Api;

namespace Mimedor.BralaVo.Agent.Services;

public interface IModuleRepositoryProvider
{
    IModuleRepository Resolve(string fullAddress);
    IEnumerable<IModuleRepository> ResolveAll();
}
