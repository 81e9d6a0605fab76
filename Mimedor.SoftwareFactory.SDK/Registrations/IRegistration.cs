namespace Mimedor.Registrations;

public interface IRegistration
{
}
