/*
 * Resolves the modules installed in an application into their configurations through the solution
 * context. It also looks up one module by id, ignoring case, and filters modules by search words.
 * Each configuration comes from asking the context about one module entry on the application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Persistence;

public class ModulePersistenceManager : BasePersistenceManager, IModulePersistenceManager
{
    private readonly ISolutionContext _context;

    public ModulePersistenceManager(ISolutionContext context)
        : base(context.MetadataPath)
    {
        _context = context;
    }

    public List<ModuleConfigurationPersistable> GetInstalledModules(ApplicationPersistable application, bool throwIfAnyNotFound = false)
    {
        var result = new List<ModuleConfigurationPersistable>();
        foreach (var module in application.Modules)
        {
            // There is one result per installed module, in application order; throwIfAnyNotFound
            // is passed through, so the context decides whether a missing configuration throws.
            result.Add(_context.GetModuleConfiguration(module, throwIfAnyNotFound));
        }
        return result;
    }

    public ModuleConfigurationPersistable GetInstalledModule(ApplicationPersistable application, string moduleId)
    {
        try
        {
            // SingleOrDefault throws InvalidOperationException when two entries share the id, and
            // the catch turns that into a message about duplicate installs.
            var installedModule = application.Modules.SingleOrDefault(x => x.ModuleId.Equals(moduleId, StringComparison.InvariantCultureIgnoreCase));

            if (installedModule == null)
            {
                return null;
            }

            return _context.GetModuleConfiguration(installedModule, false);
        }
        catch (InvalidOperationException ex)
        {
            throw new Exception($"More than one module '{moduleId}' has been installed. Inspect Modules.config and remove invalid duplicate packages.", ex);
        }
    }

    public List<ModuleConfigurationPersistable> SearchModules(string applicationId, string searchString)
    {
        var modules = _context.GetApplication(applicationId)
            .Modules
            .Select(module => _context.GetModuleConfiguration(module, false));

        if (string.IsNullOrWhiteSpace(searchString))
        {
            return modules.ToList();
        }

        // The search text is split on spaces into lowercase words, and a module matches only if
        // every word appears in its id, summary or tags. For example, "sql data" matches an id
        // containing "sql" whose tags contain "data"; a null summary or null tags fail that word's
        // test.
        var searchTerms = searchString.ToLowerInvariant().Split(' ').Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();

        return modules.Where(module => searchTerms.All(searchTerm =>
                module.Id.ToLowerInvariant().Contains(searchTerm) ||
                module.Summary?.ToLowerInvariant().Contains(searchTerm) == true ||
                module.Tags?.ToLowerInvariant().Contains(searchTerm) == true))
            .ToList();
    }
}
