/*
 * Domain event carrying an application id, a module template and a designer. All three are set
 * once by the constructor.
 */
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Events;

/// <summary>
/// Notifies consumers that an unassigned template was created.
/// </summary>
public class UnassignedTemplateCreatedEvent : IDomainEvent
{
    /// <summary>
    /// No argument is checked; null values are stored as given.
    /// </summary>
    public UnassignedTemplateCreatedEvent(string applicationId, ModuleTemplate template, ApplicationDesignerPersistable designer)
    {
        ApplicationId = applicationId;
        Template = template;
        Designer = designer;
    }

    public string ApplicationId { get; }
    public ModuleTemplate Template { get; }
    public ApplicationDesignerPersistable Designer { get; }
}
