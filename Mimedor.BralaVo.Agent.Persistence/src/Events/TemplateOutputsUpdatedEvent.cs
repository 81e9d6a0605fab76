/*
 * Domain event carrying an application id, a designer and the template output elements not yet
 * assigned to it. All three are set once in the constructor.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Events;

public class TemplateOutputsUpdatedEvent : IDomainEvent
{
    public TemplateOutputsUpdatedEvent(
        string applicationId,
        ApplicationDesignerPersistable designer,
        IList<ElementPersistable> unassignedTemplateOutputs)
    {
        ApplicationId = applicationId;
        Designer = designer;
        UnassignedTemplateOutputs = unassignedTemplateOutputs;
    }

    public string ApplicationId { get; }

    public ApplicationDesignerPersistable Designer { get; }

    /// <summary>
    /// The list is stored by reference, so later changes the caller makes to it show through this
    /// property.
    /// </summary>
    public IList<ElementPersistable> UnassignedTemplateOutputs { get; }
}
