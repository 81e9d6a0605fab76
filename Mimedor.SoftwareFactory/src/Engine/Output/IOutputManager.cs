/*
 * Publishes output files for a tracked task and application through the given transformers and
 * output log, returning a PublishResult. Separate calls send a file system change message for one
 * output file and rerun the transformers for one file at an application path.
 */
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.Plugins.FactoryExtensions;
using Mimedor.SoftwareFactory.Engine.ChangeManagement;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.BralaVo.Agent.Persistence.Output;

namespace Mimedor.SoftwareFactory.Engine.Output
{
    public interface IOutputManager
    {
        PublishResult Publish(TrackedTask task, IApplicationConfig application, IOutputFile[] outputFiles,
            ITransformOutput[] outputTransformers, IOutputLog outputLog);
        void SendFileSystemChangedMessage(IOutputFile outputFile, string applicationFilePath, IOutputLog outputLog);
        void RerunTransformers(IOutputFile outputFile, string applicationFilePath,
            ITransformOutput[] outputTransformers);
    }
}
