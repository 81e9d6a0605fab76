using Mimedor.Engine;

namespace Mimedor.Registrations;

/// <summary>
/// Registers the instances of one template against the output targets that output it.
/// </summary>
public interface ITemplateRegistration : IRegistration
{
    string TemplateId { get; }
    void DoRegistration(ITemplateInstanceRegistry registry, IApplication application);
}
