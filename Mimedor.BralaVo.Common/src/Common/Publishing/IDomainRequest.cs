namespace Mimedor.BralaVo.Common.Publishing;

/// <summary>
/// Marks a request that DomainPublisher hands to the one IRequestResponseHandler of its type.
/// </summary>
public interface IDomainRequest<TResponse>
{
}
