namespace Mimedor.Engine;

/// <summary>
/// A binary output file whose bytes may be changed before it is staged.
/// </summary>
public interface IOutputBinaryFile : IOutputFile, IReadOnlyOutputBinaryFile
{
    void ChangeContent(byte[] content);
}
