namespace Mimedor.Registrations;

public interface IApplicationTemplateInstanceRegistry
{
}
