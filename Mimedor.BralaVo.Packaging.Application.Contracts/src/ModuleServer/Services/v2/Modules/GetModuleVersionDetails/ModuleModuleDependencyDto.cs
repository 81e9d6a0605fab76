/*
 * One dependency of a module version: the identifier of the module depended on and a version spec
 * string, as listed in ModuleVersionDetailsDto.
 */
namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.GetModuleVersionDetails;

public class ModuleModuleDependencyDto
{
    public ModuleModuleDependencyDto()
    {
        ModuleIdentifier = null!;
        VersionSpec = null!;
    }

    public string ModuleIdentifier { get; set; }
    /// <summary>
    /// VersionSpec is kept as text; nothing here parses it.
    /// </summary>
    public string VersionSpec { get; set; }

    public static ModuleModuleDependencyDto Create(
        string moduleIdentifier,
        string versionSpec)
    {
        return new ModuleModuleDependencyDto
        {
            ModuleIdentifier = moduleIdentifier,
            VersionSpec = versionSpec
        };
    }
}
