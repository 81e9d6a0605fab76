/*
 * Looks up an application template's details in the repository resolved from the given address and
 * maps them to the contract DTO, forwarding the optional version and the cancellation token
 * unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Packaging.Api;

namespace Mimedor.BralaVo.Agent.Implementation.LocalApplicationTemplateServiceHandlers;

public class GetApplicationTemplateDetailsSCH
{
    private readonly IApplicationTemplateRepositoryProvider _applicationTemplateRepositoryProvider;

    public GetApplicationTemplateDetailsSCH(IApplicationTemplateRepositoryProvider applicationTemplateRepositoryProvider)
    {
        _applicationTemplateRepositoryProvider = applicationTemplateRepositoryProvider;
    }

    public async Task<ApplicationTemplateDetailsDTO> Handle(string assetRepositoryAddress, string applicationTemplateId, string? applicationTemplateVersion, CancellationToken cancellationToken = default)
    {
        // A null version is passed straight to the repository, which decides what it resolves to.
        var details = await _applicationTemplateRepositoryProvider.Resolve(assetRepositoryAddress).GetDetails(applicationTemplateId, applicationTemplateVersion, cancellationToken);
        return details.MapToDTOExplicit<ApplicationTemplateDetails, ApplicationTemplateDetailsDTO>();
    }
}
