namespace Mimedor.Templates;

public interface ITemplate
{
}
