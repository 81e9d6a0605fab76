/*
 * Execution statistic kinds numbered from 1, so the default value 0 matches no member.
 */
namespace Mimedor.BralaVo.Common.Types;

public enum SoftwareFactoryExecutionStatisticType
{
    Staged = 1,
    Applied = 2
}
