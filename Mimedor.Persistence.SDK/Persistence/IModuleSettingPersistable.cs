namespace Mimedor.Persistence;

/// <summary>
/// One module setting field.
/// </summary>
public interface IModuleSettingPersistable
{
    ModuleSettingControlType ControlType { get; set; }
    ISettingFieldOptionPersistableCollection Options { get; }
    string Value { get; set; }
}
