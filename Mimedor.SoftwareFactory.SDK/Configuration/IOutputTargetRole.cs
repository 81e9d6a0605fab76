namespace Mimedor.Configuration;

/// <summary>
/// A role an output target holds, which templates target by name.
/// </summary>
public interface IOutputTargetRole
{
    string Id { get; }
}
