/*
 * Restores modules for the given applications, reporting progress through the task delegates. It
 * returns a bool.
 */
namespace Mimedor.BralaVo.Packaging.Services.Modules
{
    public interface IModuleRestorer
    {
        bool RestoreModules(
            string[] applicationIds,
            string? clientVersion,
            StartTask startTask,
            StartSubTask startSubTask);
    }
}
