/*
 * Event reporting the end of an execution, with its duration in milliseconds as a long and whether
 * it succeeded. Only the two-argument constructor exists, so ContextId is set separately.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Events
{
    public class SoftwareFactoryExecutionCompletedMessage : IIpcEvent
    {
        public SoftwareFactoryExecutionCompletedMessage(
            long executionTimeMilliseconds, 
            bool isSuccessful)
        {
            ExecutionTimeMilliseconds = executionTimeMilliseconds;
            IsSuccessful = isSuccessful;
        }

        public string ContextId { get; set; }

        public long ExecutionTimeMilliseconds { get; set; }
        public bool IsSuccessful { get; set; }
    }
}
