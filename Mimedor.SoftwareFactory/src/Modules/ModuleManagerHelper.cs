/*
 * Builds a fresh Unity container on each call and resolves a module restorer from it. Classes in
 * the assemblies holding ModuleRestorer, Config and ModulePersistenceManager are registered by
 * convention, and then a few registrations are replaced. The solution context, HTTP client service
 * and server helper become single shared instances, and logging and migrations are bound to the
 * two nested classes. Migration calls throw, while the logger forwards work to TaskTracker.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Packaging.HttpClients;
using Mimedor.BralaVo.Packaging.Services.Modules;
using Unity;
using Unity.Lifetime;
using Unity.RegistrationByConvention;

namespace Mimedor.SoftwareFactory.Modules
{
    internal class ModuleManagerHelper
    {
        public static IModuleRestorer Resolve(ISolutionContext solutionContext)
        {
            var container = new UnityContainer();
            var assemblies = new[] { typeof(ModuleRestorer).Assembly, typeof(Config).Assembly, typeof(ModulePersistenceManager).Assembly };
            foreach (var assembly in assemblies)
            {
                AppDomain.CurrentDomain.Load(assembly.FullName);
            }

            // Each class is mapped to its matching interface (IFoo to Foo), with a new instance
            // per resolve. The explicit registrations after this replace any convention mapping
            // for the same interface, so they must come after it.
            container.RegisterTypes(
                AllClasses.FromAssemblies(assemblies),
                WithMappings.FromMatchingInterface,
                WithName.Default,
                WithLifetime.PerResolve);
            // The caller's context is registered as a single instance, so every object resolved in
            // this container sees the same one.
            container.RegisterInstance(solutionContext, new ContainerControlledLifetimeManager());
            container.RegisterType<IHttpClientService, HttpClientService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IModuleServerHelper, ModuleServerHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IModuleInstallationLogger, FactoryModuleInstallationLogger>();
            container.RegisterType<IModuleMigrationService, ModuleMigrationService>();
            return container.Resolve<IModuleRestorer>();
        }
        
        /// <summary>
        /// Every method throws InvalidOperationException, so any restore path that reaches a
        /// migration fails instead of running it.
        /// </summary>
        private class ModuleMigrationService : IModuleMigrationService
        {
            public Task RunOnInstallMigrations(string applicationId, IReadOnlyCollection<string> moduleIds)
            {
                throw new InvalidOperationException("Not supported during SF execution");
            }

            public Task RunVersionChangeMigrations(string applicationId, IReadOnlyCollection<(string moduleId, string fromVersion, string toVersion)> modules)
            {
                throw new InvalidOperationException("Not supported during SF execution");
            }

            public Task RunOnUninstallMigrations(string applicationId, IReadOnlyCollection<string> moduleIds)
            {
                throw new InvalidOperationException("Not supported during SF execution");
            }
        }
        
        /// <summary>
        /// Routes each overload to TaskTracker. The overloads without a result wrap the action in
        /// one that returns 0, so the generic versions do the work.
        /// </summary>
        private class FactoryModuleInstallationLogger : IModuleInstallationLogger
        {
            public void TrackTask(string inProgressMessage, string onCompletedMessage, Action action)
            {
                TrackTask(inProgressMessage, onCompletedMessage, () =>
                {
                    action();
                    return 0;
                });
            }

            public async Task TrackTask(string inProgressMessage, string onCompletedMessage, Func<Task> action, int? subTaskCount = null)
            {
                await TrackTask(inProgressMessage, onCompletedMessage, async () =>
                {
                    await action();
                    return 0;
                }, subTaskCount);
            }

            /// <summary>
            /// The result is captured by the lambda, so it is set only if StartTask runs the action
            /// before returning. Otherwise default(TResult) is returned.
            /// </summary>
            public TResult TrackTask<TResult>(string inProgressMessage, string onCompletedMessage, Func<TResult> action, int? subTaskCount = null)
            {
                var result = default(TResult);

                TaskTracker.StartTask(inProgressMessage, () => result = action(), subTaskCount);

                return result;
            }

            /// <summary>
            /// Same capture as the synchronous version, awaited through StartTaskAsync.
            /// </summary>
            public async Task<TResult> TrackTask<TResult>(string inProgressMessage, string onCompletedMessage, Func<Task<TResult>> action, int? subTaskCount = null)
            {
                var result = default(TResult);
                
                await TaskTracker.StartTaskAsync(inProgressMessage, async () => result = await action(), subTaskCount);

                return result;
            }
        }
    }
}
