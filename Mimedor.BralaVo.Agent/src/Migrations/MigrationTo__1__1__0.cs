/*
 * Declares a migration step whose target version is 1.1.0 and whose client version limit is 1.9.0.
 * Its Run method always throws InvalidOperationException and never touches the solution passed to
 * it.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Common.NuGet.Versioning;

namespace Mimedor.BralaVo.Agent.Migrations
{
    public class MigrationTo__1__1__0 : IMigration
    {
        public SemanticVersion MaxSupportedClientVersion { get; } = SemanticVersion.Parse("1.9.0");
        public SemanticVersion ToVersion { get; } = SemanticVersion.Parse("1.1.0");

        public void Run(SolutionPersistable solution)
        {
            // Migration obsolete
            throw new System.InvalidOperationException();
        }
    }
}
