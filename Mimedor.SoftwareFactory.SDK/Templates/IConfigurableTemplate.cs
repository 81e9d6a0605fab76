namespace Mimedor.Templates;

public interface IConfigurableTemplate
{
}
