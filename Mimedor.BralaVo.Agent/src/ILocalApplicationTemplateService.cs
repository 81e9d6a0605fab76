/*
 * Contract for searching application templates in an asset repository, reading one template
 * version's details, and creating an application either from a template or empty.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService;

// ReSharper disable CheckNamespace

namespace Mimedor.BralaVo.Agent
{
    /// <summary>
    /// Agent service that integrates with local Application Templates.
    /// </summary>
    public interface ILocalApplicationTemplateService
    {
        /// <summary>
        /// Results are paged through PagedSearchCriteriaDTO and returned in PagedResultDTO, with
        /// separate flags for prerelease and incompatible entries.
        /// </summary>
        Task<PagedResultDTO<ApplicationTemplateSearchResultDTO>> SearchApplicationTemplates(string assetRepositoryAddress, string searchString, bool includePrerelease, bool includeIncompatible, PagedSearchCriteriaDTO pagingCriteria, CancellationToken cancellationToken = default);
        /// <summary>
        /// A template is addressed by repository address, template id and version together.
        /// </summary>
        Task<ApplicationTemplateDetailsDTO> GetApplicationTemplateDetails(string assetRepositoryAddress, string applicationTemplateId, string applicationTemplateVersion, CancellationToken cancellationToken = default);
        Task<CreateApplicationResponseDTO> CreateApplicationWithTemplate(CreateApplicationWithTemplateDTO dto, CancellationToken cancellationToken = default);
        /// <summary>
        /// Both create calls return the same CreateApplicationResponseDTO, so callers can treat the
        /// result alike.
        /// </summary>
        Task<CreateApplicationResponseDTO> CreateEmptyApplication(CreateApplicationEmptyDTO dto, CancellationToken cancellationToken = default);
    }
}
