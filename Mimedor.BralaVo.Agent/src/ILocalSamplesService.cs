/*
 * Contract for searching samples in an asset repository, reading one sample version's details,
 * creating a sample, packaging a solution as a sample, and reading the sample specification.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.LocalSamplesService;

// ReSharper disable CheckNamespace

namespace Mimedor.BralaVo.Agent
{
    /// <summary>
    /// Agent service that integrates with local Samples.
    /// </summary>
    public interface ILocalSamplesService
    {
        /// <summary>
        /// Has the same shape as the template search, plus a categoryFilter string.
        /// </summary>
        Task<PagedResultDTO<SampleSearchResultDTO>> SearchSamples(string assetRepositoryAddress, string searchString, string categoryFilter, bool includePrerelease, bool includeIncompatible, PagedSearchCriteriaDTO pagingCriteria, CancellationToken cancellationToken = default);
        Task<SampleDetailsDTO> GetSampleDetails(string assetRepositoryAddress, string applicationTemplateId, string applicationTemplateVersion, CancellationToken cancellationToken = default);
        Task<CreateSampleResponseDTO> CreateSample(CreateSampleDTO dto, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns no result; everything it needs is carried in the DTO.
        /// </summary>
        Task PackageSolutionAsSample(PackageSolutionAsSampleDTO dto, CancellationToken cancellationToken = default);
        /// <summary>
        /// Needs no input beyond the cancellation token.
        /// </summary>
        Task<SampleSpecificationDTO> GetSampleSpecifcation(CancellationToken cancellationToken = default);
    }
}
