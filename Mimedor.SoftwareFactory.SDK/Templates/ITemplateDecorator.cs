namespace Mimedor.Templates;

/// <summary>
/// Marks a class that decorates templates.
/// </summary>
public interface ITemplateDecorator
{
}
