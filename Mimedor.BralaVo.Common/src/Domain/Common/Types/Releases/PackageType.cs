/*
 * Release installer package formats numbered from 1, leaving the default value 0 unnamed.
 */
namespace Mimedor.BralaVo.Domain.Common.Types.Releases;

public enum PackageType
{
    Exe = 1,
    Dmg = 2,
    AppImage = 3,
    Deb = 4,
    Rpm = 5
}
