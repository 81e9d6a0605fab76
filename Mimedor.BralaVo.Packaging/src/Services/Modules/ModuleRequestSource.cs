/*
 * Types that tag where an install request came from: another module, an interop with another
 * module, a base request, or an already installed module.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Packaging.Services.Modules;

internal interface IModuleInstallationRequestSource
{
};
internal readonly record struct ModuleRequestSource(
    string ModuleId,
    string Version) : IModuleInstallationRequestSource;
internal readonly record struct InteropRequestSource(
    string ModuleId,
    string Version,
    string OtherModuleId) : IModuleInstallationRequestSource;
internal readonly record struct BaseRequestSource : IModuleInstallationRequestSource;
internal readonly record struct AlreadyInstalledRequestSource(ModuleInstallationSettings Settings) : IModuleInstallationRequestSource;
