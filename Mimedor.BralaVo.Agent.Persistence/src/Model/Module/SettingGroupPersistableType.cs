/*
 * Tells application settings from user settings, with hyphenated XML names. With no unknown
 * member, the default value is ApplicationSettings.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    public enum SettingGroupPersistableType
    {
        [XmlEnum("application-settings")]
        ApplicationSettings,
        [XmlEnum("user-settings")]
        UserSettings
    }
}
