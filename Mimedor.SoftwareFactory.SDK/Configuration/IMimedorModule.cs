namespace Mimedor.Configuration;

/// <summary>
/// A module whose assemblies the run loaded.
/// </summary>
public interface IMimedorModule
{
    string ModuleId { get; }
    string Version { get; }
}
