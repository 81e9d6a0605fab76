namespace Mimedor.Engine;

public interface IApplication
{
}
