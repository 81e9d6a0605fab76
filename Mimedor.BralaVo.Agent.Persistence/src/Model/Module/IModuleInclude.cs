/*
 * Exposes an included module's file entries, its index entry and the module dependencies it names
 * as strings.
 */
using System.Collections.Generic;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

public interface IModuleInclude
{
    IReadOnlyCollection<FileEntry> GetFileEntries();
    ModuleIndexEntry ToIndexEntry();
    IReadOnlyCollection<string> GetModuleDependencies();
}
