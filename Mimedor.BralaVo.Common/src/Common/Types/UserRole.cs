/*
 * User roles; Administrator is 0, so an unset role reads as Administrator.
 */
namespace Mimedor.BralaVo.Common.Types;

public enum UserRole
{
    Administrator = 0,
    ModuleManager = 1,
}
