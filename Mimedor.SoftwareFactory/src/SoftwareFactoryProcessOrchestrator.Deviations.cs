/*
 * Brings the deviations log up to date after a run. For each output file it finds the log record
 * by correlation id and updates it with the file's relative path, deviation count, hashes and the
 * current user. A record is created only when the file has deviations.
 */
using System.Linq;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.SoftwareFactory.Helpers;
using Mimedor.SoftwareFactory.SharedMessaging;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.SoftwareFactory
{
    internal partial class SoftwareFactoryProcessOrchestrator
    {
        /// <summary>
        /// Records each written file's deviations in the log. A file whose change was declined
        /// keeps its record as it was, and a record whose deviations are gone drops to a count of 0,
        /// which Save leaves out.
        /// </summary>
        private static void UpdateDeviations(DeviationsLogPersistable deviationLog, ConfirmFileChangesMessage confirmations, IOutputFile[] outputFiles, IApplicationConfig application)
        {
            var deviationsByCorrelationId = deviationLog.GetFilesByCorrelationId();
            // Declined files are compared by full path, so a relative and an absolute name of the
            // same file agree.
            var declinedFiles = confirmations.Confirmations
                .Where(x => !x.PerformChange)
                .Select(x => Path.GetFullPath(x.FileName))
                .ToHashSet();

            foreach (var outputFile in outputFiles)
            {
                // Files with no correlation id have no record key; those with null Deviations or a
                // declined change keep their record untouched.
                if (outputFile.CorrelationId is null ||
                    outputFile.Deviations is null ||
                    declinedFiles.Contains(Path.GetFullPath(outputFile.TargetFilePath)))
                {
                    continue;
                }

                if (!deviationsByCorrelationId.TryGetValue(outputFile.CorrelationId, out var deviation))
                {
                    // With no record and no deviations there is nothing to keep. A file that
                    // already has a record but 0 deviations still goes on to be updated to a count
                    // of 0.
                    if (outputFile.Deviations.Count == 0)
                    {
                        continue;
                    }

                    deviation = new FileDeviationPersistable { CorrelationId = outputFile.CorrelationId };
                    deviationLog.Files.Add(deviation);
                }

                // The CRLF hash is passed as a delegate, so Update decides whether it is computed
                // at all.
                deviation.Update(GetRelativeOutputPath(application, outputFile), outputFile.Deviations.Count, outputFile.DeviationsHash,
                    () => outputFile.GetDeviationsHashCrLf(), outputFile.GetFileHashForDeviationsLog(), FactoryContext.Instance.UserAccountName,
                    FactoryContext.Instance.UserDisplayName);
            }
        }
    }
}
