/*
 * Contract for listing system suggestions and applying a chosen subset, selected by
 * SystemSuggestionType values.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SystemSuggestionsService;

namespace Mimedor.BralaVo.Agent;

public interface ISystemSuggestionsService
{
    Task<List<SystemSuggestionDto>> GetSuggestions(CancellationToken cancellationToken = default);
    Task ApplySuggestions(List<SystemSuggestionType> types, CancellationToken cancellationToken = default);
}
