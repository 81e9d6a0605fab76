namespace Mimedor.Plugins;

/// <summary>
/// A task a module offers that the user can run outside a software factory run.
/// </summary>
public interface IModuleTask
{
    string TaskTypeId { get; }
    string TaskTypeName { get; }
    /// <summary>
    /// Returns the result, usually JSON, that is handed back to the caller.
    /// </summary>
    string Execute(params string[] args);
}
