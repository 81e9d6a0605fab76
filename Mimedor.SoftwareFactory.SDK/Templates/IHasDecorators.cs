namespace Mimedor.Templates;

public interface IHasDecorators<TDecorator>
{
}
