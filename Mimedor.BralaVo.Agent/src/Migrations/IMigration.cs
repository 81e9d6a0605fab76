/*
 * A migration declares its target version and the maximum supported client version, and changes a
 * SolutionPersistable in place.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Common.NuGet.Versioning;

namespace Mimedor.BralaVo.Agent.Migrations
{
    public interface IMigration
    {
        SemanticVersion MaxSupportedClientVersion { get; }
        SemanticVersion ToVersion { get; }

        void Run(SolutionPersistable solution);
    }
}
