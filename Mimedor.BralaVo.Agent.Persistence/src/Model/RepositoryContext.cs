/*
 * Enum of the scopes a repository can belong to. Global is 0 and so the default.
 */
namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    public enum RepositoryContext
    {
        Global,
        Solution,
        Application
    }
}
