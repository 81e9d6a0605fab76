namespace Mimedor.Templates;

public interface ITemplateDecorator
{
}
