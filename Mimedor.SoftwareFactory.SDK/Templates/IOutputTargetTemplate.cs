using System.Diagnostics.CodeAnalysis;

namespace Mimedor.Templates;

/// <summary>
/// A template an output target outputs, with the target's settings for it.
/// </summary>
public interface IOutputTargetTemplate
{
    string Id { get; }
    bool IsEnabled();
    /// <summary>
    /// Whether the settings let the template output for this model.
    /// </summary>
    bool IsApplicableToModel(object model);
    /// <summary>
    /// The id of the model element that configures this template output, when there is one.
    /// </summary>
    bool TryGetElementId([MaybeNullWhen(false)] out string elementId);
}
