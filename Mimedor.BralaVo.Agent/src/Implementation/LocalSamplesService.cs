/*
 * Serves sample operations by resolving, per call, the handler type dedicated to each operation
 * from the injected service provider and awaiting its Handle method with the same arguments. The
 * class keeps only the provider, so its calls are independent and share no state here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.LocalSamplesService;
using Mimedor.BralaVo.Agent.Implementation.LocalSamplesServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation
{
    public class LocalSamplesService : ILocalSamplesService
    {
        /// <summary>
        /// Handlers are resolved from this provider on every call and never cached, so their
        /// lifetime follows their container registration.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public LocalSamplesService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<PagedResultDTO<SampleSearchResultDTO>> SearchSamples(string assetRepositoryAddress, string searchString, string categoryFilter, bool includePrerelease, bool includeIncompatible, PagedSearchCriteriaDTO pagingCriteria, CancellationToken cancellationToken = default)
        {
            // All seven arguments, including the category filter and paging criteria, go to the
            // handler in the same order without checks. Null filters or criteria are therefore
            // handled, or rejected, by the handler.
            return await _serviceProvider.GetRequiredService<SearchSamplesSCH>().Handle(assetRepositoryAddress, searchString, categoryFilter, includePrerelease, includeIncompatible, pagingCriteria, cancellationToken);
        }

        public async Task<SampleDetailsDTO> GetSampleDetails(string assetRepositoryAddress, string applicationTemplateId, string applicationTemplateVersion, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetSampleDetailsSCH>().Handle(assetRepositoryAddress, applicationTemplateId, applicationTemplateVersion, cancellationToken);
        }

        public async Task<CreateSampleResponseDTO> CreateSample(CreateSampleDTO dto, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<CreateSampleSCH>().Handle(dto, cancellationToken);
        }

        public async Task PackageSolutionAsSample(PackageSolutionAsSampleDTO dto, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<PackageSolutionAsSampleSCH>().Handle(dto, cancellationToken);
        }

        public async Task<SampleSpecificationDTO> GetSampleSpecifcation(CancellationToken cancellationToken = default)
        {
            // Takes no input besides the token, so the handler alone decides what specification is
            // returned. A missing registration faults the returned task.
            return await _serviceProvider.GetRequiredService<GetSampleSpecifcationSCH>().Handle(cancellationToken);
        }
    }
}
