using System;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    /// <summary>
    /// Values are implicit, 0 to 4; inserting a member renumbers those after it.
    /// </summary>
    public enum MetadataType
    {
        Uml,
        Services,
        Model,
        [Obsolete()]
        Domain,
        [Obsolete()]
        DataContracts,
        /// <summary>
        /// Metadata found through an application's metadata locations rather than by kind.
        /// </summary>
        ByLocation
    }
}
