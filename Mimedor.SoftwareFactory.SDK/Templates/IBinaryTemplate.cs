namespace Mimedor.Templates;

public interface IBinaryTemplate
{
}
