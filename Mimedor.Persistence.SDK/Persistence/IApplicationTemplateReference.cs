namespace Mimedor.Persistence;

/// <summary>
/// The application template (id and version) an application was created from.
/// </summary>
public interface IApplicationTemplateReference
{
    string Id { get; }
    string Version { get; }
}
