/*
 * PublishResult holds a read-only collection that pairs each output file with its recorded file
 * deviation.
 */
using System.Collections.Generic;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence.Output;

namespace Mimedor.SoftwareFactory.Engine.Output
{
    public class PublishResult
    {
        public PublishResult(IReadOnlyCollection<(IOutputFile OutputFile, FileDeviationPersistable Deviation)> deviations)
        {
            Deviations = deviations;
        }

        public IReadOnlyCollection<(IOutputFile OutputFile, FileDeviationPersistable Deviation)> Deviations { get; }
    }
}
