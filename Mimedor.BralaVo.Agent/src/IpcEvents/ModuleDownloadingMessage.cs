/*
 * Event reporting download progress for one module version as raw byte counts.
 */
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents
{
    public class ModuleDownloadingMessage : IIpcEvent
    {
        /// <summary>
        /// All four payload properties are get-only and fixed here; only ContextId can change
        /// later. No ratio is computed, and no check ties DoneBytes to TotalBytes.
        /// </summary>
        public ModuleDownloadingMessage(string moduleId, string version, long doneBytes, long totalBytes)
        {
            ModuleId = moduleId;
            Version = version;
            DoneBytes = doneBytes;
            TotalBytes = totalBytes;
        }
        
        public string ModuleId { get; }
        public string Version { get; }
        public long DoneBytes { get; }
        public long TotalBytes { get; }
        public string ContextId { get; set; }
    }
}
