namespace Mimedor.Templates;

/// <summary>
/// A template that decorators of TDecorator can be added to.
/// </summary>
public interface IHasDecorators<TDecorator>
{
    void AddDecorator(TDecorator decorator);
}
