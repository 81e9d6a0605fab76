namespace Mimedor.Registrations;

public interface IApplicationTemplateRegistration
{
}
