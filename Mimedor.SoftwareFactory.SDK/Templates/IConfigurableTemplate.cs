namespace Mimedor.Templates;

/// <summary>
/// A template whose file metadata the engine builds from its defaults and the application's
/// configuration.
/// </summary>
public interface IConfigurableTemplate
{
    ITemplateFileConfig GetTemplateFileConfig();
    /// <summary>
    /// Null when the template has no variables to bind.
    /// </summary>
    ITemplateBindingContext BindingContext { get; }
    void ConfigureFileMetadata(IFileMetadata fileMetadata);
}
