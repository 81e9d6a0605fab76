namespace Mimedor.Templates;

/// <summary>
/// The model that ${...} variables in a template's file name, location and custom metadata are
/// resolved against.
/// </summary>
public interface ITemplateBindingContext
{
    object GetRootModel();
}
