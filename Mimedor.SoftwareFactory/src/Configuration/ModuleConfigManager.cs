/*
 * Lazily creates and caches one ApplicationModuleConfigManager per application id, built from the
 * solution context and its metadata path. Package info and package config requests are forwarded
 * to that cached manager.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.SoftwareFactory.Configuration;

public class ModuleConfigManager
{
    private readonly Dictionary<string, ApplicationModuleConfigManager> _applicationModuleManagers;
    private readonly string _metadataLocation;
    private readonly ISolutionContext _solutionContext;

    public ModuleConfigManager(ISolutionContext solutionContext)
    {
        _metadataLocation = solutionContext.MetadataPath;
        _applicationModuleManagers = new Dictionary<string, ApplicationModuleConfigManager>();
        _solutionContext = solutionContext;
    }

    /// <summary>
    /// Creates a manager only on the first use of an id, so later calls reuse the same instance.
    /// </summary>
    private void Load(string applicationId)
    {
        if (!_applicationModuleManagers.ContainsKey(applicationId))
        {
            _applicationModuleManagers[applicationId] = new ApplicationModuleConfigManager(_solutionContext, _metadataLocation, applicationId);
        }
    }
    internal IEnumerable<IModulePluginInfo> GetModuleInfo(string applicationId)
    {
        Load(applicationId);
        return _applicationModuleManagers[applicationId].GetPackageInfo();
    }

    internal IEnumerable<IMimedorModuleConfig> GetModuleConfig(string applicationId)
    {
        Load(applicationId);
        return _applicationModuleManagers[applicationId].GetPackageConfig();
    }

    /// <summary>
    /// Does not call Load, so the id must already have gone through GetModuleInfo or
    /// GetModuleConfig. Otherwise the dictionary lookup throws KeyNotFoundException.
    /// </summary>
    internal ApplicationModuleConfigManager GetApplicationPackageManager(string applicationId)
    {
        return _applicationModuleManagers[applicationId];
    }
}
