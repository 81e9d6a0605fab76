/*
 * Domain event carrying an informational installation message. It is built only through Create,
 * and its message can't be changed afterwards.
 */
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Events;

public class ApplicationInstallationInfoEvent : IDomainEvent
{
    private ApplicationInstallationInfoEvent()
    {
    }

    public static ApplicationInstallationInfoEvent Create(string message)
    {
        return new ApplicationInstallationInfoEvent { Message = message };
    }

    public string Message { get; private set; }
}
