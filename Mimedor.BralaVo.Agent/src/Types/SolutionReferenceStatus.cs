/*
 * Result of resolving a solution reference; Okay is fixed at 0, so it is the enum's default value.
 */
namespace Mimedor.BralaVo.Agent.Types
{
    public enum SolutionReferenceStatus
    {
        Okay = 0,
        NotFound,
        LoadError
    }
}
