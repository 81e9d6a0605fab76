/*
 * Declares loading an application's designer model by its application id.
 */
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Persistence.Api
{
    public interface IModelerPersistenceManager
    {
        ApplicationDesignerPersistable LoadModel(string applicationId);
    }
}
