namespace Mimedor.Templates;

/// <summary>
/// A template generated for one model, by which other templates can find it.
/// </summary>
public interface ITemplateWithModel
{
    object Model { get; }
}
