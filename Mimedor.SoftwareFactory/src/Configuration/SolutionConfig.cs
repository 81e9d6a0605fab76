/*
 * Exposes solution-level configuration and metadata providers, reading the solution context again
 * on each call. Application configs are built per application reference, and metadata providers
 * are created from the applications' metadata locations.
 */
using System.Collections.Generic;
using System.Linq;
using Mimedor.Configuration;
using Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.Metadata;

namespace Mimedor.SoftwareFactory.Configuration;

public class SolutionConfig : ISolutionConfig, ISolutionMetadataProvider
{
    private readonly ISolutionContext _solutionContext;

    public SolutionConfig(ISolutionContext solutionContext)
    {
        _solutionContext = solutionContext;
    }

    public string Id => _solutionContext.Solution.Id;

    public string SolutionFilePath => _solutionContext.Solution.AbsolutePath;

    public string SolutionRootLocation => _solutionContext.Solution.RootLocation;

    public string SolutionName => _solutionContext.Solution.Name;

    public IApplicationConfig GetApplicationConfig(string applicationId)
    {
        // A new ApplicationConfig is created on every call; nothing is cached.
        return new ApplicationConfig(_solutionContext.GetApplication(applicationId), _solutionContext);
    }

    public IEnumerable<IApplicationConfig> GetApplicationConfigs()
    {
        // Calls GetApplicationConfig once per application reference, so the result follows the
        // solution's reference order.
        return _solutionContext.Solution.ApplicationReferences.Select(x => GetApplicationConfig(x.Id)).ToList();
    }

    public IReadOnlyList<IApplicationReference> GetApplicationReferences()
    {
        return _solutionContext.Solution.ApplicationReferences.Select(s => (IApplicationReference)new ApplicationReferenceReference(s)).ToList();
    }

    /// <summary>
    /// Creates one provider per metadata location of the single given application, with no
    /// duplicate removal.
    /// </summary>
    public IReadOnlyList<IMetadataProvider> GetApplicationMetadataProviders(string applicationId)
    {
        return _solutionContext.GetApplication(applicationId).MetadataLocations
            .Select(s => new VelsaNorMetadataProvider(_solutionContext, s.Id, s.Name)).ToList();
    }
    public IReadOnlyList<IMetadataProvider> GetSolutionMetadataProviders()
    {
        // Gathers metadata locations across all referenced applications and keeps the first
        // location for each Id. A location shared by several applications therefore yields a
        // single provider.
        return _solutionContext.Solution.ApplicationReferences
            .SelectMany(s => _solutionContext.GetApplication(s.Id).MetadataLocations)
            .DistinctBy(x => x.Id)
            .Select(s => new VelsaNorMetadataProvider(_solutionContext, s.Id, s.Name))
            .ToArray();
    }
}
