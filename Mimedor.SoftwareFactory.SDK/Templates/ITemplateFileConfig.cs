namespace Mimedor.Templates;

public interface ITemplateFileConfig
{
}
