/*
 * Change manager whose user confirmation goes through the host: it forwards the file-change prompt
 * to FactoryContext.Instance.Host with SendAndWait and returns the ConfirmFileChangesMessage it
 * gets back. The constructor only hands its four dependencies to ChangeManagerBase.
 */
using Mimedor.Eventing;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory.Engine.ChangeManagement;

public class InteractiveElectronChangeManager : ChangeManagerBase
{
    public InteractiveElectronChangeManager(ISoftwareFactoryEventDispatcher eventDispatcher, ISolutionContext solutionContext, IOutputFileWatcher outputFileWatcher, IOutputLog outputLog) : base(eventDispatcher, solutionContext, outputFileWatcher, outputLog)
    {
    }

    public override ConfirmFileChangesMessage GetConfirmationsFromUser(PromptFileChangesMessage userPrompt)
    {
        return FactoryContext.Instance.Host.SendAndWait<ConfirmFileChangesMessage>(userPrompt);
    }
}
