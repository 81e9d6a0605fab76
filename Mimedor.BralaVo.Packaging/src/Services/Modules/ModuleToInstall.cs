/*
 * Accumulates the installation requests for one module id into a single plan of version and
 * settings. The constructor starts from the first request and raises its version to any known
 * minimum for that module. It then passes that request through AddRequiredBy like every later
 * request. Each further request can only raise the version or turn settings on. Once a top-level
 * request has been seen, the version and settings stay fixed.
 */
using System;
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Packaging.Services.Modules
{
    internal class ModuleToInstall
    {
        private readonly HashSet<ModuleInstallationRequest> _requiredBy = new HashSet<ModuleInstallationRequest>();

        /// <summary>
        /// Example: a request for 1.0.0 with a minimum of 1.2.0 for the same id starts at 1.2.0; a
        /// null dictionary or a missing entry keeps 1.0.0.
        /// </summary>
        public ModuleToInstall(ModuleInstallationRequest request, IReadOnlyDictionary<string, NuGetVersion> minimumDependencyModuleVersions)
        {
            var minimumDependencyModuleVersion = NuGetVersion.Parse(request.Version);
            if (minimumDependencyModuleVersions != null &&
                minimumDependencyModuleVersions.TryGetValue(request.Id, out var minVersion) &&
                minimumDependencyModuleVersion < minVersion)
            {
                minimumDependencyModuleVersion = minVersion;
            }

            Id = request.Id;
            Version = minimumDependencyModuleVersion;
            Settings = request.Settings;

            AddRequiredBy(request);
        }

        public string Id { get; }
        public NuGetVersion Version { get; private set; }
        public ModuleInstallationSettings Settings { get; private set; }
        public bool IsAlreadyInstalledOnly { get; private set; }
        public bool IsTopLevelRequest { get; private set; }

        public void AddRequiredBy(ModuleInstallationRequest request)
        {
            if (request.Id != Id)
            {
                throw new Exception("Ids must match");
            }

            // Only the very first recorded request can mark the module as already-installed-only;
            // a later request that contributes clears the flag again.
            if (_requiredBy.Count == 0 && request.Source is AlreadyInstalledRequestSource)
            {
                IsAlreadyInstalledOnly = true;
                _requiredBy.Add(request);
                return;
            }

            // Once the module is top-level, every later request returns here, so neither the
            // version nor the settings change after that; top-level requests are not added to the
            // required-by set.
            if (IsTopLevelRequest || request.Source is BaseRequestSource)
            {
                IsTopLevelRequest = true;
                return;
            }

            var requestVersion = NuGetVersion.Parse(request.Version);
            // A request is absorbed without effect when the current version is at least its
            // version and every setting it turns on is already on. Example: current 2.1.0 with
            // designers on absorbs a 2.0.0 request with designers off.
            if (Version >= requestVersion &&
                (Settings.InstallTemplateOutputs || !request.Settings.InstallTemplateOutputs) &&
                (Settings.EnableFactoryExtensions || !request.Settings.EnableFactoryExtensions) &&
                (Settings.InstallDesigners || !request.Settings.InstallDesigners) &&
                (Settings.InstallDesignerMetadata || !request.Settings.InstallDesignerMetadata) &&
                (Settings.InstallApplicationSettings || !request.Settings.InstallApplicationSettings))
            {
                return;
            }

            _requiredBy.Add(request);
            IsAlreadyInstalledOnly = false;

            if (requestVersion > Version)
            {
                Version = requestVersion;
            }

            // Settings are merged by OR, so a flag once enabled stays enabled.
            Settings = new ModuleInstallationSettings(
                enableFactoryExtensions: Settings.EnableFactoryExtensions || request.Settings.EnableFactoryExtensions,
                installDesigners: Settings.InstallDesigners || request.Settings.InstallDesigners,
                installTemplateOutputs: Settings.InstallTemplateOutputs || request.Settings.InstallTemplateOutputs,
                installDesignerMetadata: Settings.InstallDesignerMetadata || request.Settings.InstallDesignerMetadata,
                installApplicationSettings: Settings.InstallApplicationSettings || request.Settings.InstallApplicationSettings);
        }
        public override string ToString()
        {
            return $"{Id} {Version}";
        }
    }
}
