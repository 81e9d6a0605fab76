/*
 * Brings a solution file up to the current format version as one tracked task. Three specific
 * version strings are reset and saved without running anything. Otherwise every registered
 * migration whose target lies above the solution's version runs in ascending order, and the
 * version is advanced after each step. The solution is saved once at the end. Any pending
 * migration that declares a maximum supported client version stops the run with an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Migrations;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common.NuGet.Versioning;

namespace Mimedor.BralaVo.Agent.Implementation.SolutionServiceHandlers
{
    public class MigrationSolutionSCH
    {
        private readonly ITaskTracker _taskTracker;
        /// <summary>
        /// Every registered migration. The loop uses each one's ToVersion,
        /// MaxSupportedClientVersion and Run.
        /// </summary>
        private readonly IEnumerable<IMigration> _migrations;

        public MigrationSolutionSCH(
            ITaskTracker taskTracker,
            IEnumerable<IMigration> migrations
            )
        {
            _taskTracker = taskTracker;
            _migrations = migrations;
        }

        public async Task Handle(string solutionAbsolutePath, CancellationToken cancellationToken = default)
        {
            var solution = SolutionPersistable.Load(solutionAbsolutePath);
            // The start message and the completion message both use the version as loaded, before
            // any step has run.
            _taskTracker.StartTask($"Running migration from {solution.Version} to {SolutionPersistable.CurrentVersion}", () =>
            {
                // The versions "4.5.19", "4.5.20" and "4.5.22-a" are rewritten to "3.3.0" and
                // saved immediately. The return ends the task body, so no migration runs in that
                // call.
                switch (solution.Version)
                {
                    case
                        "4.5.19" or
                        "4.5.20" or
                        "4.5.22-a":
                        solution.Version = "3.3.0";
                        solution.Save();
                        return;
                }

                // The local parsed version drives the comparisons below, so ordering is semantic
                // rather than textual.
                var version = SemanticVersion.Parse(solution.Version);
                // Ascending order makes steps chain. For example, a solution at 3.3.0 with
                // migrations to 3.4.0 and 3.5.0 runs 3.4.0 first, then compares 3.4.0 against
                // 3.5.0 and runs that too.
                foreach (var migration in _migrations.OrderBy(x => x.ToVersion))
                {
                    // Migrations at or below the current version are skipped. An up-to-date
                    // solution runs none and is simply saved again.
                    if (version >= migration.ToVersion)
                    {
                        continue;
                    }

                    // A pending migration with a MaxSupportedClientVersion aborts the loop. Steps
                    // already applied in this call changed the solution only in memory, because
                    // this method's Save is never reached.
                    if (migration.MaxSupportedClientVersion != null)
                    {
                        var fromVersion = solution.Version is null
                            ? string.Empty
                            : $" from {solution.Version}";

                        throw new Exception($"Solution migration{fromVersion} is not supported in this version if Mimedor Architect (i.e. it is too old).\n\n" +
                                            $"Please install Mimedor Architect v{migration.MaxSupportedClientVersion} to migrate this solution, " +
                                            $"before upgrading again to this version of Mimedor Architect.\"");
                    }

                    // Messages use the version before the step, e.g. "Migrating solution from
                    // 3.3.0 to 3.4.0".
                    _taskTracker.StartSubTask($"Migrating solution from {version} to {migration.ToVersion}",
                        () => migration.Run(solution),
                        onCompletionMessage: $"Migrated solution from {version} to {migration.ToVersion}");

                    // The stored string and the local comparison value both advance, so the next
                    // iteration compares against the version just reached.
                    solution.Version = migration.ToVersion.ToString();
                    version = migration.ToVersion;
                }

                // A single save after all steps writes the final version together with the
                // migrations' changes.
                solution.Save();
            }, onCompletionMessage: $"Migration completed ({SolutionPersistable.CurrentVersion})");
        }
    }
}
