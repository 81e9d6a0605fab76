using Mimedor.Engine;

namespace Mimedor.Registrations;

/// <summary>
/// Registers a template whose files go under the application's output root rather than an output
/// target.
/// </summary>
public interface IApplicationTemplateRegistration : IRegistration
{
    string TemplateId { get; }
    void DoRegistration(IApplicationTemplateInstanceRegistry registry, IApplication application);
}
