/*
 * Release target operating systems; System.OperatingSystem shares this name, so files importing
 * both need qualification.
 */
namespace Mimedor.BralaVo.Domain.Common.Types.Releases;

public enum OperatingSystem
{
    Windows = 1,
    MacOs = 2,
    Linux = 3
}
