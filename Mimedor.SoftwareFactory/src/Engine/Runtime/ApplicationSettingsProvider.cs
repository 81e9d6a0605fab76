/*
 * Looks up setting groups, and settings within them, by id from the application configuration's
 * module settings, giving null when either the group or the setting is missing.
 */
using System.Collections.Generic;
using System.Linq;
using Mimedor.Configuration;
using Mimedor.Engine;

namespace Mimedor.SoftwareFactory.Engine.Runtime
{
    public class ApplicationSettingsProvider : IApplicationSettingsProvider
    {
        private readonly IEnumerable<IGroupSettings> _settings;

        public ApplicationSettingsProvider(IApplicationConfig application)
        {
            _settings = application.ModuleSetting;
        }

        public IGroupSettings GetGroup(string groupId)
        {
            // SingleOrDefault gives null when no group matches and throws if two groups share the
            // id.
            return _settings.SingleOrDefault(x => x.Id == groupId);
        }

        public ISetting GetSetting(string groupId, string settingId)
        {
            return GetGroup(groupId)?.GetSetting(settingId);
        }
    }
}
