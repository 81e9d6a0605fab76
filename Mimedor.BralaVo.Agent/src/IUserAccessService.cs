using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.UserAccessService;

// ReSharper disable CheckNamespace

namespace Mimedor.BralaVo.Agent
{
    /// <summary>
    /// Agent service that integrates with user access.
    /// </summary>
    public interface IUserAccessService
    {
        /// <summary>
        /// Returns what the current user may do in the given application.
        /// </summary>
        Task<ApplicationUserPrivilegesDTO> CheckUserPrivilegesForApplication(string applicationId, CancellationToken cancellationToken = default);
    }
}
