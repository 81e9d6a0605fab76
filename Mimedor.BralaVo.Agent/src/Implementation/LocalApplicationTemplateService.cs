/*
 * Exposes four application-template operations by resolving a dedicated handler from the injected
 * service provider on each call and awaiting that handler's Handle method, with the caller's
 * arguments passed through unchanged and in the same order. The only state is the provider, so
 * calls do not depend on one another. Results and validation all come from the resolved handlers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService;
using Mimedor.BralaVo.Agent.Implementation.LocalApplicationTemplateServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation
{
    public class LocalApplicationTemplateService : ILocalApplicationTemplateService
    {
        /// <summary>
        /// Used only to resolve handlers at call time. The class never caches a handler, so each
        /// call gets whatever instance the container's registration for that handler type yields.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public LocalApplicationTemplateService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<PagedResultDTO<ApplicationTemplateSearchResultDTO>> SearchApplicationTemplates(string assetRepositoryAddress, string searchString, bool includePrerelease, bool includeIncompatible, PagedSearchCriteriaDTO pagingCriteria, CancellationToken cancellationToken = default)
        {
            // GetRequiredService throws InvalidOperationException when the handler type is not
            // registered. Because the method is async, that exception and any from Handle land in
            // the returned task instead of escaping synchronously.
            return await _serviceProvider.GetRequiredService<SearchApplicationTemplatesSCH>().Handle(assetRepositoryAddress, searchString, includePrerelease, includeIncompatible, pagingCriteria, cancellationToken);
        }

        public async Task<ApplicationTemplateDetailsDTO> GetApplicationTemplateDetails(string assetRepositoryAddress, string applicationTemplateId, string applicationTemplateVersion, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetApplicationTemplateDetailsSCH>().Handle(assetRepositoryAddress, applicationTemplateId, applicationTemplateVersion, cancellationToken);
        }

        public async Task<CreateApplicationResponseDTO> CreateApplicationWithTemplate(CreateApplicationWithTemplateDTO dto, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<CreateApplicationWithTemplateSCH>().Handle(dto, cancellationToken);
        }

        public async Task<CreateApplicationResponseDTO> CreateEmptyApplication(CreateApplicationEmptyDTO dto, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<CreateEmptyApplicationSCH>().Handle(dto, cancellationToken);
        }
    }
}
