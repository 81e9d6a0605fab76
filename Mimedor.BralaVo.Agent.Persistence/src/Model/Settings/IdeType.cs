/*
 * Names an IDE choice. Auto is first, so it is the default value.
 */
namespace Mimedor.BralaVo.Agent.Persistence.Model.Settings;

public enum IdeType
{
    Auto,
    Other,
    Vs,
    VsCode,
    JetBrainsRider,
    IntelliJ,
}
