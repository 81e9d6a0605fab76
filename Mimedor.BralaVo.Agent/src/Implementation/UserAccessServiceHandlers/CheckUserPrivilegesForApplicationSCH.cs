/*
 * Looks up an application in the current solution context, asks the user access manager whether
 * the user may use it, and packs the answer (access flag and LocLimit) into an
 * ApplicationUserPrivilegesDTO.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.UserAccessService;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;

namespace Mimedor.BralaVo.Agent.Implementation.UserAccessServiceHandlers
{
    public class CheckUserPrivilegesForApplicationSCH
    {
        private readonly ISolutionContext _solutionContext;
        private readonly IUserAccessManager _userAccessManager;

        public CheckUserPrivilegesForApplicationSCH(
            ISolutionContext solutionContext, IUserAccessManager userAccessManager)
        {
            _solutionContext = solutionContext;
            _userAccessManager = userAccessManager;
        }

        public async Task<ApplicationUserPrivilegesDTO> Handle(string applicationId, CancellationToken cancellationToken = default)
        {
            // GetApplication must yield a non-null application, since its Id is read with no null
            // check.
            var application = _solutionContext.GetApplication(applicationId: applicationId);

            // The access check receives the resolved application's Id, not the raw argument; the
            // cancellation token is not forwarded.
            var accessResponse = await _userAccessManager.HasAccessToApplication(application.Id);

            return ApplicationUserPrivilegesDTO.Create(
                applicationId: application.Id,
                hasAccess: accessResponse.HasAccess,
                locLimit: accessResponse.LocLimit);
        }

    }
}
