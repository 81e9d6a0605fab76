/*
 * Release build architectures numbered from 1, so the default value 0 has no name.
 */
namespace Mimedor.BralaVo.Domain.Common.Types.Releases;

public enum Architecture
{
    X64 = 1,
    MacOSUniversal = 2
}
