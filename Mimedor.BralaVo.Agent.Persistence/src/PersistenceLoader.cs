/*
 * Implements IPersistenceLoader by handing each load to the static loader of the matching
 * persistable type, taking the solution path and the application id from the injected
 * configuration provider.
 */
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence
{
    public class PersistenceLoader : IPersistenceLoader
    {
        private readonly IApplicationConfigurationProvider _applicationConfigurationProvider;

        public PersistenceLoader(IApplicationConfigurationProvider applicationConfigurationProvider)
        {
            _applicationConfigurationProvider = applicationConfigurationProvider;
        }

        public ISolutionPersistable LoadSolution()
        {
            return SolutionPersistable.Load(_applicationConfigurationProvider.GetSolutionConfig().SolutionFilePath);
        }

        public IApplicationPersistable LoadCurrentApplication()
        {
            // Reloads the whole solution on every call, then looks up the application by its
            // configured id; the cast throws InvalidCastException for a non-null result of another
            // type and passes null through.
            return (IApplicationPersistable)LoadSolution()
                .GetApplication(_applicationConfigurationProvider.GetApplicationConfig().Id);
        }

        public IApplicationDesignerPersistable LoadApplicationDesigner(string designerPath)
        {
            return ApplicationDesignerPersistable.Load(designerPath);
        }

        public IUserSettingsPersistable LoadUserSetting()
        {
            return UserSettingsPersistable.LoadFromAppData();
        }

        public IApplicationPersistable LoadApplication(string applicationPath)
        {
            return ApplicationPersistable.Load(applicationPath);
        }
    }
}
