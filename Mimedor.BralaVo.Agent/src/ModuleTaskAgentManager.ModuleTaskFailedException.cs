namespace Mimedor.BralaVo.Agent;

public partial class ModuleTaskAgentManager
{
    internal partial class ModuleTaskFailedException
    {
        /// <summary>
        /// The module task host's report of the failure, also used as the message.
        /// </summary>
        public ModuleTaskFailedException(string exceptionAsString) : base(exceptionAsString)
        {
            ExceptionAsString = exceptionAsString;
        }
    }
}
