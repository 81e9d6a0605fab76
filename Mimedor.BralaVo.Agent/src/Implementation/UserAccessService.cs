/*
 * Answers whether the current user has privileges for an application by resolving
 * CheckUserPrivilegesForApplicationSCH from the dependency-injection container on each call and
 * returning its DTO unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.UserAccessService;
using Mimedor.BralaVo.Agent.Implementation.UserAccessServiceHandlers;
using Microsoft.Extensions.DependencyInjection;
 
namespace Mimedor.BralaVo.Agent.Implementation
{
    public class UserAccessService : IUserAccessService
    {
        private readonly IServiceProvider _serviceProvider;

        public UserAccessService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// The application id is passed through unchecked; the handler turns it into an application
        /// before checking access.
        /// </summary>
        public async Task<ApplicationUserPrivilegesDTO> CheckUserPrivilegesForApplication(string applicationId, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<CheckUserPrivilegesForApplicationSCH>().Handle(
                applicationId: applicationId,
                cancellationToken: cancellationToken);
        }
    }
}
