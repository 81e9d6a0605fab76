/*
 * Resolves a template repository from a caller-supplied address, asks it for one template's
 * details by identifier and version, and turns the result into a SampleDetailsDTO. The nested
 * parts (defaults, component groups, settings and minimum module versions) are converted with the
 * mapping extension methods, while the icon is built by hand.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService;
using Mimedor.BralaVo.Agent.Contracts.LocalSamplesService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Packaging.Api;

namespace Mimedor.BralaVo.Agent.Implementation.LocalSamplesServiceHandlers;

/// <summary>
/// Looks up a sample's details in a repository and maps them to a DTO.
/// </summary>
public class GetSampleDetailsSCH
{
    /// <summary>
    /// Holds a provider, not a repository, so which repository is used is decided per request.
    /// </summary>
    private readonly IApplicationTemplateRepositoryProvider _sampleRepositoryProvider;

    public GetSampleDetailsSCH(
        IApplicationTemplateRepositoryProvider sampleRepositoryProvider)
    {
        _sampleRepositoryProvider = sampleRepositoryProvider;
    }

    public async Task<SampleDetailsDTO> Handle(
        string assetRepositoryAddress,
        string applicationTemplateId,
        string applicationTemplateVersion,
        CancellationToken cancellationToken = default)
    {
        // Resolving on every call lets each request target a different repository address without
        // any cached state in the handler.
        var sample = await _sampleRepositoryProvider.Resolve(assetRepositoryAddress)
            .GetDetails(
                applicationTemplateId,
                applicationTemplateVersion,
                cancellationToken);

        if (sample is null)
        {
            // A sample that cannot be found is reported as an exception, not as a null result.
            throw new System.Exception($"Architecture Template [{applicationTemplateId}@{applicationTemplateVersion}] could not found in repository [{assetRepositoryAddress}].");
        }

        // The icon type is cast from the repository's value to the common IconType enum, so the
        // two must agree on numeric values. Defaults is a single object and uses MapToDTOExplicit,
        // while the three collections use MapToDTO.
        var dto = SampleDetailsDTO.Create(
            type: sample.Type,
            identifier: sample.Identifier,
            version: sample.Version,
            name: sample.DisplayName,
            allowRenameApplication: sample.AllowRenameApplication,
            includeSourceCode: sample.IncludeSourceCode,
            fullDescription: sample.LongDescription,
            coverImageUrl: sample.CoverImageUrl,
            additionalImages: sample.AdditionalImages,
            icon: IconDTO.Create((Mimedor.BralaVo.Common.Types.IconType)sample.Icon.Type.Value, sample.Icon.Source),
            defaults: sample.Defaults.MapToDTOExplicit<ApplicationTemplateDefaults, ApplicationTemplateDefaultsDTO>(),
            componentGroups: sample.ComponentGroups.MapToDTO<ApplicationTemplateDetails_ComponentGroup, ApplicationTemplateDetails_ComponentGroupDTO>(),
            additionalSettings: sample.AdditionalSettings.MapToDTO<SettingsGroupPersistable, ApplicationTemplateSettings_GroupDTO>(),
            minimumDependencyVersions: sample.MinimumDependencyVersions.MapToDTO<ApplicationTemplateDetails_Module, ModuleDto>());
        return dto;
    }
}
