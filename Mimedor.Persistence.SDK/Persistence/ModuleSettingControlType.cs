namespace Mimedor.Persistence;

/// <summary>
/// The control a module setting is edited with.
/// </summary>
public enum ModuleSettingControlType
{
    Hidden = -1,
    TextBox = 0,
    Number,
    Checkbox,
    Switch,
    TextArea,
    Select,
    MultiSelect
}
