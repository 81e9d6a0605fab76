/*
 * Holds one static, writable location setting shared across the process.
 */
namespace Mimedor.BralaVo.Agent.Persistence;

public static class Config
{
    public static string SolutionReferencePersistanceLocation = "";
}
