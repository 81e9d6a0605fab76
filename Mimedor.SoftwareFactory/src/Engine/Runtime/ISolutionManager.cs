/*
 * Gives the solution name and root location, reads solution and per-application configuration, and
 * creates an application manager from an application id, its persisted output cache and factory
 * extensions.
 */
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence.Output;
using System.Collections.Generic;

namespace Mimedor.SoftwareFactory.Engine.Runtime;

public interface ISolutionManager
{
    string SolutionName { get; }
    string RootLocation { get; }
    IApplicationManager CreateApplicationManager(string applicationId, ApplicationOutputCachePersistable outputCache, IEnumerable<Mimedor.Plugins.IFactoryExtension> factoryExtensions);
    IApplicationConfig GetApplicationConfig(string applicationId);
    ISolutionConfig GetSolutionConfig();
}
