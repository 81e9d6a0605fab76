/*
 * Lists system suggestions and applies a chosen set of them. Each method resolves its handler from
 * the dependency-injection container at call time and awaits Handle with the arguments passed by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SystemSuggestionsService;
using Mimedor.BralaVo.Agent.Implementation.SystemSuggestionsServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation
{
    public class SystemSuggestionsService : ISystemSuggestionsService
    {
        private readonly IServiceProvider _serviceProvider;

        public SystemSuggestionsService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<List<SystemSuggestionDto>> GetSuggestions(CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetSuggestionsSCH>().Handle(
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// The list of suggestion types goes to ApplySuggestionsSCH unchanged; that handler decides
        /// per platform what applying them means.
        /// </summary>
        public async Task ApplySuggestions(List<SystemSuggestionType> types, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<ApplySuggestionsSCH>().Handle(
                types: types,
                cancellationToken: cancellationToken);
        }
    }
}
