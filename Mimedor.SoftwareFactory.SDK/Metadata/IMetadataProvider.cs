using System.Collections.Generic;

namespace Mimedor.Metadata;

/// <summary>
/// Serves the metadata of one designer, identified by id and by name.
/// </summary>
public interface IMetadataProvider
{
    string MetadataId { get; }
    string MetadataName { get; }

    /// <summary>
    /// The models of the given type across the solution.
    /// </summary>
    IEnumerable<TModel> GetMetadata<TModel>();

    /// <summary>
    /// The models of the given type in one application.
    /// </summary>
    IEnumerable<TModel> GetMetadata<TModel>(string applicationId);
}
