/*
 * Contract for a modeler's lifecycle: loading a model, packages, settings and config for an
 * application, saving or exporting package models, and creating or renaming models and packages.
 * Most calls take an application id together with a modeler or designer id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings;

// ReSharper disable CheckNamespace

namespace Mimedor.BralaVo.Agent
{
    /// <summary>
    /// Agent service used to manage the lifecycle of modelers e.g. loading, saving, validation etc.
    /// </summary>
    public interface IModelerManagementService
    {
        /// <summary>
        /// Loads the whole model for one application and modeler pair.
        /// </summary>
        Task<ModelerModelDTO> LoadModelV2(string applicationId, string modelerId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Loads a single package by its identifier within an application.
        /// </summary>
        Task<PackageModelDTO> LoadPackage(PackageIdentifierModelDTO packageIdentifier, string applicationId, CancellationToken cancellationToken = default);
        Task<ModelerSettingsDTO> LoadSettings(string applicationId, string modelerId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Saves a list of package DTOs under a designer id and reports a bool.
        /// </summary>
        Task<bool> SaveModel(string applicationId, string designerId, List<PackageModelDTO> packageDtos, CancellationToken cancellationToken = default);
        /// <summary>
        /// Needs no application id and returns the export as a string.
        /// </summary>
        Task<string> ExportModel(string modelerId, List<PackageModelDTO> packages, CancellationToken cancellationToken = default);

        Task<List<PackageLookupDTO>> LookupPackages(string applicationId, CancellationToken cancellationToken = default);
        Task<DesignerConfigDTO> LoadConfig(string applicationId, string modelerId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Works from a path alone, with no application or modeler id.
        /// </summary>
        Task CreateModel(string modelPath, CancellationToken cancellationToken = default);
        Task RenamePackage(string packagePath, string newName, CancellationToken cancellationToken = default);
        Task CreatePackage(string designerId, PackageCreateDTO dto, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns package identifiers for a designer and package type.
        /// </summary>
        Task<List<PackageIdentifierModelDTO>> GetDefaultPackageDependencies(string designerId, string packageTypeId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a single correlations DTO for an application.
        /// </summary>
        Task<Contracts.ModelerManagementService.MetadataFileCorrelationsDto> GetMetadataOutputFileCorrelations(string applicationId, CancellationToken cancellationToken = default);
    }
}
