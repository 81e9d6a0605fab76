/*
 * A domain event that reports download progress for one module version as done and total byte
 * counts. The constructor sets every property, and none can change afterwards.
 */
using Mimedor.BralaVo.Common.Publishing;
using System;

namespace Mimedor.BralaVo.Agent.Services.Events
{
    public class ModuleDownloadingEvent : IDomainEvent
    {
        public ModuleDownloadingEvent(string moduleId, string version, long doneBytes, long totalBytes)
        {
            ModuleId = moduleId;
            Version = version;
            TotalBytes = totalBytes;
            DoneBytes = doneBytes;
        }

        public string ModuleId { get; }
        public string Version { get; }
        public long DoneBytes { get; }
        public long TotalBytes { get; }
    }
}
