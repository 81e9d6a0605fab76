namespace Mimedor.Templates;

/// <summary>
/// A template whose file content is bytes.
/// </summary>
public interface IBinaryTemplate
{
    byte[] RunBinaryTemplate();
}
