/*
 * Serves user-level setting groups and settings by id. The groups are loaded from the persisted
 * app data when the object is built, and the API key comes from the license details.
 */
using System.Collections.Generic;
using System.Linq;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.SoftwareFactory.Configuration;

namespace Mimedor.SoftwareFactory.Engine.Runtime
{
    public class UserSettingsProvider : IUserSettingsProvider
    {
        private readonly IEnumerable<IGroupSettings> _settings;

        public UserSettingsProvider(LicenseDetails licenseDetails)
        {
            // Loaded and copied into a list once, so changes made to the stored settings
            // afterwards are not seen by this instance.
            _settings = UserSettingsPersistable.LoadFromAppData()
                .SettingGroups
                .Select(x => new ModuleSettings(x))
                .ToList();

            // A null licenseDetails leaves the key null instead of throwing.
            MimedorOpenAIApiKey = licenseDetails?.MimedorOpenAiApiKey;
        }

        public string MimedorOpenAIApiKey { get; }

        public IGroupSettings GetGroup(string groupId)
        {
            // Null when no group matches; throws if two groups share the id.
            return _settings.SingleOrDefault(x => x.Id == groupId);
        }

        public ISetting GetSetting(string groupId, string settingId)
        {
            return GetGroup(groupId)?.GetSetting(settingId);
        }
    }
}
