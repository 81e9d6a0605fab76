namespace Mimedor.Registrations;

public interface IOutputTargetRegistry
{
}
