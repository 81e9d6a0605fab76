namespace Mimedor.Registrations;

public interface ITemplateRegistration
{
}
