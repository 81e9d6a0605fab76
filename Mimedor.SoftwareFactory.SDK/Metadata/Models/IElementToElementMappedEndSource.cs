using System.Collections.Generic;

namespace Mimedor.Metadata.Models;

/// <summary>
/// A source of a mapped end, named by its expression identifier.
/// </summary>
public interface IElementToElementMappedEndSource
{
    string MappingType { get; }
    string MappingTypeId { get; }
    string ExpressionIdentifier { get; }
    IList<IElementMappingPathTarget> Path { get; }
}
