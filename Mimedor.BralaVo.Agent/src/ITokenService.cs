using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent
{
    /// <summary>
    /// Agent service that integrates setting of authentication tokens.
    /// </summary>
    public interface ITokenService
    {
        /// <summary>
        /// Sets the authentication token that later calls use.
        /// </summary>
        Task Set(string token, CancellationToken cancellationToken = default);
    }
}
