/*
 * Declares what an install run works with. One part is a progress-logger contract whose TrackTask
 * overloads wrap plain, value-returning and asynchronous work with an in-progress message and an
 * optional completion message. The other part is two init-only types: one for an application's
 * requested modules and its already-installed registry, and one for a single requested module.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;

namespace Mimedor.BralaVo.Agent.Services.Api
{
    public interface IModuleInstallationLogger
    {
        void TrackTask(string inProgressMessage, string onCompletedMessage, System.Action action);
        /// <summary>
        /// Each overload that has no completion message forwards default (null) for it to the full
        /// overload of the same shape. The generic and task overloads also leave subTaskCount at
        /// null, so an implementation need only supply the four full overloads.
        /// </summary>
        void TrackTask(string inProgressMessage, System.Action action) => TrackTask(inProgressMessage, default, action);
        TResult TrackTask<TResult>(string inProgressMessage, string onCompletedMessage, System.Func<TResult> action, int? subTaskCount = default);
        TResult TrackTask<TResult>(string inProgressMessage, System.Func<TResult> action) => TrackTask(inProgressMessage, default, action);
        System.Threading.Tasks.Task TrackTask(string inProgressMessage, string onCompletedMessage, System.Func<System.Threading.Tasks.Task> action, int? subTaskCount = default);
        System.Threading.Tasks.Task TrackTask(string inProgressMessage, System.Func<System.Threading.Tasks.Task> action) => TrackTask(inProgressMessage, default, action);
        System.Threading.Tasks.Task<TResult> TrackTask<TResult>(string inProgressMessage, string onCompletedMessage, System.Func<System.Threading.Tasks.Task<TResult>> action, int? subTaskCount = default);
        System.Threading.Tasks.Task<TResult> TrackTask<TResult>(string inProgressMessage, System.Func<System.Threading.Tasks.Task<TResult>> action) => TrackTask(inProgressMessage, default, action);
    }
}

namespace Mimedor.BralaVo.Agent.Services.Api
{
    public class ModuleInstallationApplication
    {
        public required string ApplicationId { get; init; }
        /// <summary>
        /// Both dictionaries are keyed by string, and required plus init means every instance sets
        /// them once, when it is created.
        /// </summary>
        public required IReadOnlyDictionary<string, ModuleInstallationModule> Modules { get; init; }
        public required IReadOnlyDictionary<string, ModuleConfigurationPersistable> AlreadyInstalledModulesRegistry { get; init; }
    }
}

namespace Mimedor.BralaVo.Agent.Services.Api
{
    public class ModuleInstallationModule
    {
        public required string Id { get; init; }
        public required string Version { get; init; }
        public required ModuleInstallationSettings Settings { get; init; }
    }
}
