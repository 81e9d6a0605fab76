/*
 * One template's output: a run check, generated text, file metadata, template and correlation id.
 */
using Mimedor.Templates;

namespace Mimedor.SoftwareFactory.Engine;

public interface ITemplateOutput
{
    bool CanRunTemplate();
    string GenerateOutput();
    IFileMetadata FileMetadata { get; }
    ITemplate Template { get; }
    string CorrelationId { get; }
}
