/*
 * Provides a solution context fixed at construction. Both context checks only test for null, so
 * passing an application makes GetCurrentContextId return its id, otherwise the solution's id.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.Persistence;

public class StaticSolutionContext : SolutionContextBase
{
    public StaticSolutionContext(SolutionPersistable solution, ApplicationPersistable application = null)
    {
        Solution = solution;
        Application = application;
    }

    public override SolutionPersistable Solution { get; }

    public override ApplicationPersistable Application { get; }

    public override bool InSolutionContext()
    {
        return Solution != null;
    }

    public override bool InApplicationContext()
    {
        return Application != null;
    }
}
