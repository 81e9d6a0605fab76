namespace Mimedor.Engine;

/// <summary>
/// An output file whose content is bytes; its text members carry only a size summary.
/// </summary>
public interface IReadOnlyOutputBinaryFile : IReadOnlyOutputFile
{
    byte[] BinaryContent { get; }
    byte[] BinaryTemplateOutput { get; }
    byte[] GetPreviousFilePathBinaryContent();
    byte[] GetPreviousTemplateBinaryOutput();
}
