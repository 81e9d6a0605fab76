/*
 * Domain event carrying an installation error message. With a private constructor and private
 * setter, instances come only from Create, and the message stays fixed afterwards.
 */
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Events;

public class ApplicationInstallationErrorEvent : IDomainEvent
{
    private ApplicationInstallationErrorEvent()
    {
    }

    public static ApplicationInstallationErrorEvent Create(string message)
    {
        return new ApplicationInstallationErrorEvent { Message = message };
    }

    public string Message { get; private set; }
}
