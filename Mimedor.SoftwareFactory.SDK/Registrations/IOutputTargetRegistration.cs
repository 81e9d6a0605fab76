namespace Mimedor.Registrations;

public interface IOutputTargetRegistration
{
}
