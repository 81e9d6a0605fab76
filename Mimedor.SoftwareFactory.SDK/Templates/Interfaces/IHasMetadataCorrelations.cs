using System.Collections.Generic;

namespace Mimedor.Templates.Interfaces
{
    /// <summary>
    /// A template that names the models its file was generated from, and where in the file each
    /// one shows, for the output log.
    /// </summary>
    public interface IHasMetadataCorrelations
    {
        IEnumerable<IMetadataCorrelation> MetadataCorrelations { get; }
    }
}
