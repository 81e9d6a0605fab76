namespace Mimedor.Registrations;

public interface IDecoratorRegistry
{
}
