/*
 * Wraps a stored group of application module settings as an IGroupSettings and indexes its
 * settings by Id for lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Mimedor.Configuration;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.SoftwareFactory.Configuration;

internal class ModuleSettings : IGroupSettings
{
    private readonly IDictionary<string, ISetting> _settings;

    public string Id { get; }

    public string Title { get; set; }

    public ModuleSettings(ApplicationModuleSettingsPersistable persistable)
    {
        // ToDictionary throws if two settings share an Id.
        _settings = persistable.Settings.ToDictionary(x => x.Id, x => (ISetting)new Setting(x.Id, x.Title, x.Value));
        Id = persistable.Id;
        Title = persistable.Title;
    }

    /// <summary>
    /// Returns null for an unknown id instead of throwing.
    /// </summary>
    public ISetting GetSetting(string settingId)
    {
        if (!_settings.ContainsKey(settingId))
        {
            return null;
        }
        return _settings[settingId];
    }
}
