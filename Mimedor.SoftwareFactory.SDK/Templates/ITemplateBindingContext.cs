namespace Mimedor.Templates;

public interface ITemplateBindingContext
{
}
