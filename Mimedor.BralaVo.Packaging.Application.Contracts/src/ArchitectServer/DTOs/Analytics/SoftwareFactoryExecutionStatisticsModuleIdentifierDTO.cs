/*
 * Names one module and its version inside the Modules list of an execution statistics record.
 */
namespace Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;

public class SoftwareFactoryExecutionStatisticsModuleIdentifierDTO
{
    public SoftwareFactoryExecutionStatisticsModuleIdentifierDTO()
    {
        // Both strings stay null until Create or a setter assigns them.
        ModuleId = null!;
        Version = null!;
    }

    public string ModuleId { get; set; }
    public string Version { get; set; }

    public static SoftwareFactoryExecutionStatisticsModuleIdentifierDTO Create(
        string moduleId,
        string version)
    {
        return new SoftwareFactoryExecutionStatisticsModuleIdentifierDTO
        {
            ModuleId = moduleId,
            Version = version
        };
    }
}
