/*
 * Declares the asynchronous operations on applications: reading, looking up, configuring,
 * deleting, copying and packaging them, plus designer and module-setting changes. Several calls
 * name an application by id, while LookupApplication and DeleteApplication take a path and
 * CopyApplication carries ApplicationPath in its DTO. Every method takes a cancellation token that
 * defaults to one that never cancels, and the DTO types are named through the
 * Contracts.ApplicationService namespace.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent
{
    public interface IApplicationService
    {
        Task<Contracts.ApplicationService.ApplicationDTO> GetApplication(string applicationId, CancellationToken cancellationToken = default);
        Task<List<Contracts.ApplicationService.ApplicationLookupDTO>> LookupApplications(CancellationToken cancellationToken = default);
        Task<Contracts.ApplicationService.ApplicationLookupDTO> LookupApplication(string applicationPath, CancellationToken cancellationToken = default);
        Task<Contracts.ApplicationService.ApplicationSettingsDTO> GetConfiguration(string applicationId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the edited settings plus rename options and returns a result holding
        /// IsNameInSyncWithFileSystem. SynchronizeUnderlyingPaths takes the same options type for
        /// an application id.
        /// </summary>
        Task<Contracts.ApplicationService.ApplicationSettingsSavedResultDTO> UpdateConfiguration(Contracts.ApplicationService.ApplicationSettingsDTO dto, Contracts.ApplicationService.ApplicationRenameOptionsDTO options, CancellationToken cancellationToken = default);
        Task SynchronizeUnderlyingPaths(string applicationId, Contracts.ApplicationService.ApplicationRenameOptionsDTO options, CancellationToken cancellationToken = default);
        Task DeleteApplication(string applicationPath, CancellationToken cancellationToken = default);
        Task SetDesignerEnabled(string applicationId, string designerId, bool isEnabled, CancellationToken cancellationToken = default);
        Task UpdateModuleSettings(string applicationId, Contracts.ApplicationService.ApplicationModuleSettingsDTO dto, CancellationToken cancellationToken = default);
        Task CopyApplication(Contracts.ApplicationService.ApplicationCopyDTO dto, CancellationToken cancellationToken = default);
        Task PackageAsModule(Contracts.ApplicationService.ApplicationPackageAsModuleDTO dto, CancellationToken cancellationToken = default);
        Task<Contracts.ApplicationService.ApplicationPackageAsModuleSpecificationDTO> GetModuleSpecification(string applicationId, CancellationToken cancellationToken = default);
    }
}
