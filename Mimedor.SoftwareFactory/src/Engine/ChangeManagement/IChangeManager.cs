/*
 * Declares change tracking for generated output on top of IChanges. It records statistics for
 * output files, writes staged copies of changes and deviations under a staging base path, and
 * builds a user prompt from a publish result. The signatures chain: the prompt is the input for
 * gathering confirmations, and those confirmations are what CommitChanges takes for a tracked
 * task.
 */
using Mimedor.Engine;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.SoftwareFactory.Engine.Output;
using Mimedor.BralaVo.Agent.Persistence.Output;

namespace Mimedor.SoftwareFactory.Engine.ChangeManagement
{
    public interface IChangeManager : IChanges
    {
        void TrackStatistics(IOutputFile[] outputFiles);
        void CommitChanges(TrackedTask task, ConfirmFileChangesMessage confirmations, CommitChangesOptions option);
        SoftwareFactoryExecutionStatisticsMessage GetStatistics();
        PromptFileChangesMessage BuildUserPrompt(PublishResult publishResult);
        ConfirmFileChangesMessage GetConfirmationsFromUser(PromptFileChangesMessage userPrompt);
        FileChange WriteStagedChange(IOutputFile outputFile, bool isIgnored, string isIgnoredNotes);
        FileDeviation WriteStagedDeviation(IOutputFile outputFile, FileDeviationPersistable previousDeviation);
        string StagedFilesBasePath { get; }
        string GetStagedPath(string outputFileTargetFilePath);
    }
}
