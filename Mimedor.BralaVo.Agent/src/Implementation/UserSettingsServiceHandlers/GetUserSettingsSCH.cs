/*
 * Assembles a UserSettingsDTO from the user settings and the asset repository list persisted in
 * app data, filling defaults where stored values are missing. The open-in-IDE and admin sections
 * fall back to fresh objects, and the application location falls back to a folder under the user
 * profile. The other fields are copied straight from the stored settings.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.UserSettingsService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Settings;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Agent.Implementation.UserSettingsServiceHandlers
{
    public class GetUserSettingsSCH
    {

        public GetUserSettingsSCH()
        {
        }

        /// <summary>
        /// Nothing is awaited, so loading and mapping run synchronously and the cancellation token
        /// is never checked.
        /// </summary>
        public async Task<UserSettingsDTO> Handle(CancellationToken cancellationToken = default)
        {
            var userSettings = UserSettingsPersistable.LoadFromAppData();
            var repositories = AssetRepositoriesPersistable.LoadFromAppData();

            // The fallback applies when no settings were loaded or they hold no OpenInIde; it
            // leaves IntelliJPath and RiderPath at their defaults.
            var openInIde = userSettings?.OpenInIde ?? new OpenInIdeSettings()
            {
                PreferredIde = IdeType.Auto,
                OtherIdeExecutable = null,
                OtherIdeArguments = null
            };

            var adminSettings = userSettings?.AdminSettings ?? new AdminSettings()
            {
                OrganizationId = null
            };

            // Unlike the two guarded sections above, these fields read userSettings and
            // repositories directly, so both loads must return an object. A missing location
            // becomes the user profile folder combined with "source" and "repos".
            return new UserSettingsDTO()
            {
                DefaultApplicationLocation = userSettings.DefaultApplicationLocation ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "source", "repos"),
                Repositories = repositories.Entries.Select(x => Contracts.AssetRepositoryService.AssetRepositoryDTO.Create(
                    name: x.Name,
                    address: x.Address,
                    fullAddress: x.Address,
                    isBuiltIn: x.IsBuiltIn,
                    context: x.Context))
                    .ToList(),
                DiffToolExecutable = userSettings.DiffToolExecutable,
                DiffToolArguments = userSettings.DiffToolArguments,
                OpenInIde = new OpenInIdeSettingsDto
                {
                    PreferredIde = openInIde.PreferredIde,
                    OtherIdeExecutable = openInIde.OtherIdeExecutable,
                    OtherIdeArguments = openInIde.OtherIdeArguments,
                    IntelliJPath = openInIde.IntelliJPath,
                    RiderPath = openInIde.RiderPath
                },
                AdminSettings = new AdminSettingsDTO()
                {
                    OrganizationId = adminSettings.OrganizationId,
                },
                SettingGroups = userSettings.SettingGroups.MapToDTO<ApplicationModuleSettingsPersistable, Mimedor.BralaVo.Agent.Contracts.ApplicationService.ApplicationModuleSettingsDTO>()
            };
        }
    }
}
