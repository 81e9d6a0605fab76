namespace Mimedor.Persistence;

/// <summary>
/// One group of module settings held in an application config.
/// </summary>
public interface IApplicationModuleSettingsPersistable
{
    IIconModelPersistable Icon { get; }
    IModuleSettingPersistableCollection Settings { get; }
    string Title { get; set; }
}
