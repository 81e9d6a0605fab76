using Mimedor.Templates;

namespace Mimedor.SoftwareFactory.Engine;

/// <summary>
/// Outputs given content to a given path under the current folder, through a template that only
/// returns that content.
/// </summary>
internal partial class SimpleTemplateOutput
{
    public SimpleTemplateOutput(string filename, string content)
    {
        Template = new FakeTemplate(filename, content);
    }

    public ITemplate Template { get; }

    public IFileMetadata FileMetadata => Template.GetMetadata();

    /// <summary>
    /// The file metadata carries no correlation id, so this is null.
    /// </summary>
    public string CorrelationId => FileMetadata.CustomMetadata.TryGetValue("CorrelationId", out var value) ? value : null;

    public bool CanRunTemplate() => Template.CanRunTemplate();

    public string GenerateOutput() => Template.RunTemplate();

    private partial class FakeTemplate
    {
        private readonly string _content;
        private readonly IFileMetadata _fileMetadata;

        public string Id => typeof(FakeTemplate).FullName;
    }
}
