using System.Collections.Generic;

namespace Mimedor.Metadata.Models;

/// <summary>
/// A stereotype applied to a model item, with its property values.
/// </summary>
public interface IStereotype
{
    string Name { get; }

    /// <summary>
    /// The definition the stereotype was applied from.
    /// </summary>
    IStereotypeDefinition Definition { get; }

    /// <summary>
    /// The active properties that have a definition.
    /// </summary>
    IEnumerable<IStereotypeProperty> Properties { get; }

    /// <summary>
    /// The property with the given definition id or name; throws when there is none.
    /// </summary>
    IStereotypeProperty GetProperty(string nameOrId);
}
