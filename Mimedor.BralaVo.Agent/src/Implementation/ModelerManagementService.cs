/*
 * Fronts modeler operations on models, packages, settings and config. Each method resolves its own
 * handler from the injected provider when called and awaits that handler's Handle with the
 * arguments unchanged. This class holds no model data between calls and imposes no order on them;
 * any sequencing is left to callers and handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings;
using Mimedor.BralaVo.Agent.Contracts.ModelerManagementService;
using Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation
{
    public class ModelerManagementService : IModelerManagementService
    {
        /// <summary>
        /// Only the provider is stored. Handler instances are requested on every call, so their
        /// lifetime and any state they keep follow the container registration.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public ModelerManagementService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<ModelerModelDTO> LoadModelV2(string applicationId, string modelerId, CancellationToken cancellationToken = default)
        {
            // A missing handler registration makes GetRequiredService throw. Inside this async
            // method, that surfaces as a faulted task when awaited.
            return await _serviceProvider.GetRequiredService<LoadModelV2SCH>().Handle(applicationId, modelerId, cancellationToken);
        }

        public async Task<PackageModelDTO> LoadPackage(PackageIdentifierModelDTO packageIdentifier, string applicationId, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<LoadPackageSCH>().Handle(packageIdentifier, applicationId, cancellationToken);
        }

        public async Task<ModelerSettingsDTO> LoadSettings(string applicationId, string modelerId, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<LoadSettingsSCH>().Handle(applicationId, modelerId, cancellationToken);
        }

        public async Task<bool> SaveModel(string applicationId, string designerId, List<PackageModelDTO> packageDtos, CancellationToken cancellationToken = default)
        {
            // Arguments keep their order: application id, designer id, then the package list. The
            // list is the same object the caller holds, not a copy.
            return await _serviceProvider.GetRequiredService<SaveModelSCH>().Handle(applicationId, designerId, packageDtos, cancellationToken);
        }

        public async Task<string> ExportModel(string modelerId, List<PackageModelDTO> packages, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<ExportModelSCH>().Handle(modelerId, packages, cancellationToken);
        }

        public async Task<List<PackageLookupDTO>> LookupPackages(string applicationId, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<LookupPackagesSCH>().Handle(applicationId, cancellationToken);
        }

        public async Task<DesignerConfigDTO> LoadConfig(string applicationId, string modelerId, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<LoadConfigSCH>().Handle(applicationId, modelerId, cancellationToken);
        }

        public async Task CreateModel(string modelPath, CancellationToken cancellationToken = default)
        {
            // Returns no value. The returned task mirrors completion of the handler's task, so
            // callers learn of a failure only through the exception it carries.
            await _serviceProvider.GetRequiredService<CreateModelSCH>().Handle(modelPath, cancellationToken);
        }

        public async Task RenamePackage(string packagePath, string newName, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<RenamePackageSCH>().Handle(packagePath, newName, cancellationToken);
        }

        public async Task CreatePackage(string designerId, PackageCreateDTO dto, CancellationToken cancellationToken = default)
        {
            // Both the designer id and the creation DTO are forwarded unchecked, so a null DTO
            // reaches the handler as is.
            await _serviceProvider.GetRequiredService<CreatePackageSCH>().Handle(designerId, dto, cancellationToken);
        }

        public async Task<List<PackageIdentifierModelDTO>> GetDefaultPackageDependencies(string designerId, string packageTypeId, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetDefaultPackageDependenciesSCH>().Handle(designerId, packageTypeId, cancellationToken);
        }

        public async Task<MetadataFileCorrelationsDto> GetMetadataOutputFileCorrelations(string applicationId, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetMetadataOutputFileCorrelationsSCH>().Handle(applicationId, cancellationToken);
        }
    }
}
