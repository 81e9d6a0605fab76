namespace Mimedor.Plugins;

/// <summary>
/// A module's hook into the run; what it does is given by the life-cycle interfaces it also
/// implements. Extensions run in Order, then Id.
/// </summary>
public interface IFactoryExtension
{
    string Id { get; }
    int Order { get; }
}
