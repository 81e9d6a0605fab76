namespace Mimedor.Templates;

public interface IFileMetadata
{
}
