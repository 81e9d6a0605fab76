namespace Mimedor.Registrations;

public interface ITemplateInstanceRegistry
{
}
