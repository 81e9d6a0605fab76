namespace Mimedor.Persistence;

/// <summary>
/// Loads the solution, applications, designers and user settings.
/// </summary>
public interface IPersistenceLoader
{
    ISolutionPersistable LoadSolution();
    IApplicationPersistable LoadCurrentApplication();
    IApplicationDesignerPersistable LoadApplicationDesigner(string designerPath);
    IUserSettingsPersistable LoadUserSetting();
    IApplicationPersistable LoadApplication(string applicationPath);
}
