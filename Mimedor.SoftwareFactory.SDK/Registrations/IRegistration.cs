namespace Mimedor.Registrations;

/// <summary>
/// Marks a module class the engine creates to register output targets, templates or decorators.
/// </summary>
public interface IRegistration
{
}
