namespace Mimedor.Registrations;

public interface IDecoratorRegistration
{
}
