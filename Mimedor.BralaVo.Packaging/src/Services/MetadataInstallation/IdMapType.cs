/*
 * Kinds of model item an id mapping can refer to.
 */
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Packaging.Services.MetadataInstallation
{
    public enum IdMapType
    {
        Element,
        Package,
        AssociationEnd
    }
}
