namespace Mimedor.Templates;

/// <summary>
/// Produces the content of one file.
/// </summary>
public interface ITemplate
{
    string Id { get; }
    /// <summary>
    /// Where the file goes and how it is written; CustomMetadata["CorrelationId"] ties the file to
    /// its entry in the output log across runs.
    /// </summary>
    IFileMetadata GetMetadata();
    bool CanRunTemplate();
    /// <summary>
    /// The file's content; must not be null.
    /// </summary>
    string RunTemplate();
}
