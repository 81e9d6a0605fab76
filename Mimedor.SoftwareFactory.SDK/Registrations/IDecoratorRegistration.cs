using Mimedor.Engine;

namespace Mimedor.Registrations;

/// <summary>
/// Registers a decorator on the templates already registered.
/// </summary>
public interface IDecoratorRegistration : IRegistration
{
    string DecoratorId { get; }
    void DoRegistration(IDecoratorRegistry registry, IApplication application);
}
