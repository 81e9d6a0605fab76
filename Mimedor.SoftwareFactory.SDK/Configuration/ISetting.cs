namespace Mimedor.Configuration;

/// <summary>
/// One setting of a settings group.
/// </summary>
public interface ISetting
{
    string Id { get; }
    string Title { get; }
    string Value { get; }
}
