/*
 * Internal access to one module version's configuration and designer configs. When the
 * configuration is missing, GetConfiguration runs the onNotFound callback.
 */
using System;
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;

namespace Mimedor.BralaVo.Packaging.Services.Modules
{
    internal interface IModuleDataProvider
    {
        ModuleConfigurationPersistable GetConfiguration(string moduleId, string version, Action onNotFound);
        IReadOnlyCollection<Agent.Persistence.Model.Common.ApplicationDesignerPersistable> GetDesignerConfigs(string moduleId, string version);
    }
}
