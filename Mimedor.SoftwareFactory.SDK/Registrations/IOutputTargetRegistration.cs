using Mimedor.Engine;

namespace Mimedor.Registrations;

/// <summary>
/// Registers output targets; all of them are registered before any template.
/// </summary>
public interface IOutputTargetRegistration : IRegistration
{
    void Register(IOutputTargetRegistry registry, IApplication application);
}
