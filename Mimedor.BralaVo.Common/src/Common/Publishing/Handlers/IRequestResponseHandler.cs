/*
 * Contract for asynchronously answering a request, where the request type fixes the response type
 * through IDomainRequest.
 */
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Common.Publishing.Handlers;

public interface IRequestResponseHandler<in TRequest, TResponse> where TRequest : IDomainRequest<TResponse>
{
    Task<TResponse> Handle(TRequest request);
}
