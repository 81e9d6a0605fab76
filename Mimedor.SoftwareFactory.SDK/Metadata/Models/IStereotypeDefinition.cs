using System.Collections.Generic;

namespace Mimedor.Metadata.Models;

/// <summary>
/// The definition of a stereotype and its properties.
/// </summary>
public interface IStereotypeDefinition : IMetadataModel
{
    string Name { get; }
    IPackage Package { get; }
    IList<IStereotypePropertyDefinition> Properties { get; }
}
