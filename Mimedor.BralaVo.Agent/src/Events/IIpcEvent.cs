/*
 * Contract for every event: a settable ContextId and a name taken from the runtime type.
 */
namespace Mimedor.BralaVo.Agent.Events
{
    public interface IIpcEvent
    {
        /// <summary>
        /// Default interface member, so it is reachable only through an IIpcEvent reference; for
        /// example, it yields "ConsoleOutputMessage" for that class.
        /// </summary>
        public string EventIdentifier => GetType().Name;
        string ContextId { get; set; }
    }
}
