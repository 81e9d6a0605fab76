namespace Mimedor.Persistence;

/// <summary>
/// A module installed in an application.
/// </summary>
public interface IInstalledModule
{
}
