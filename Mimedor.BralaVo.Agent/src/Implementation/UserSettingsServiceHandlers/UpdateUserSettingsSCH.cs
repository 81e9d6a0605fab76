/*
 * Writes an edited UserSettingsDTO back to the settings stored in app data. It loads the current
 * settings, overwrites the scalar fields, replaces the IDE and admin sections, merges each setting
 * group's values, then saves once at the end. Repository entries in the DTO are not written here.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.UserSettingsService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Settings;

namespace Mimedor.BralaVo.Agent.Implementation.UserSettingsServiceHandlers
{
    public class UpdateUserSettingsSCH
    {

        public UpdateUserSettingsSCH()
        {

        }

        public async Task Handle(UserSettingsDTO dto, CancellationToken cancellationToken = default)
        {
            var userSettings = UserSettingsPersistable.LoadFromAppData();

            userSettings.DiffToolExecutable = dto.DiffToolExecutable;
            userSettings.DiffToolArguments = dto.DiffToolArguments;
            userSettings.DefaultApplicationLocation = dto.DefaultApplicationLocation;
            userSettings.OpenInIde = new OpenInIdeSettings()
            {
                PreferredIde = dto.OpenInIde.PreferredIde,
                OtherIdeExecutable = dto.OpenInIde.OtherIdeExecutable,
                OtherIdeArguments = dto.OpenInIde.OtherIdeArguments,
                IntelliJPath = dto.OpenInIde.IntelliJPath,
                RiderPath = dto.OpenInIde.RiderPath
            };

            userSettings.AdminSettings = new AdminSettings()
            {
                OrganizationId = dto.AdminSettings.OrganizationId,
            };

            // Each group's settings become an Id-to-Value dictionary; for example, settings a=1
            // and b=2 give {a: 1, b: 2}. Duplicate Ids within one group make ToDictionary throw
            // ArgumentException.
            foreach (var group in dto.SettingGroups)
            {
                userSettings.UpdateSettingsValues(
                    moduleSettingsConfigId: group.Id,
                    settingsValues: group.Settings.ToDictionary(x => x.Id, x => x.Value));
            }

            // Save runs only after every group is applied, so an exception earlier in the method
            // skips saving entirely.
            userSettings.Save();
        }
    }
}
