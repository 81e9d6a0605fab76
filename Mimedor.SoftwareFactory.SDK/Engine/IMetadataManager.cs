using System;
using System.Collections.Generic;

namespace Mimedor.Engine;

/// <summary>
/// Gives templates the models of the solution's designers.
/// </summary>
public interface IMetadataManager
{
    [Obsolete("Use GetSolutionMetadata, or GetMetadata with an application id.")]
    IEnumerable<TMetaModel> GetMetadata<TMetaModel>(MetadataIdentifier metadataId);
    /// <summary>
    /// The models of the designer across every application of the solution.
    /// </summary>
    IEnumerable<TMetaModel> GetSolutionMetadata<TMetaModel>(MetadataIdentifier metadataId);
    IEnumerable<TMetaModel> GetMetadata<TMetaModel>(MetadataIdentifier metadataId, string applicationId);
    /// <summary>
    /// The designer by id or name.
    /// </summary>
    IDesigner GetDesigner(string applicationId, string designerId);
}
