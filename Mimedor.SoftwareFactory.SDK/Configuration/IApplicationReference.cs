namespace Mimedor.Configuration;

/// <summary>
/// The solution's entry for one of its applications.
/// </summary>
public interface IApplicationReference
{
    string Id { get; }
    string Name { get; }
    string SolutionFolder { get; }
    string RelativePath { get; }
}
