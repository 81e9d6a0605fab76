/*
 * Describes one staged file change, with its correlation id, previous path, content and template
 * output; ChangeContent replaces the content and template output in one call.
 */
namespace Mimedor.Engine;

/// <summary>
/// One staged change to a file.
/// </summary>
public interface IChange
{
    string Id { get; }
    string CorrelationId { get; }
    string FilePath { get; }
    string PreviousFilePath { get; }
    string Content { get; }
    string TemplateOutput { get; }
    string Context { get; }
    HasDestructiveChanges? HasDestructiveChanges { get; set; }
    void ChangeContent(string content, string templateOutput);
}
