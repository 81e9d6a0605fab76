/*
 * Looks up the file a previous run recorded, either for a template or for a path plus correlation
 * id, and returns it as a read-only IFileLog or null. Both public overloads feed one private
 * lookup against the wrapped IOutputLog, and the template overload works out its path and
 * correlation id from the template's metadata.
 */
using Mimedor.Engine;
using Mimedor.SoftwareFactory.Templates;

namespace Mimedor.SoftwareFactory.Engine.Runtime
{
    internal class PreviousExecutionOutputLogAdapter : IExecutionOutputLog
    {
        private readonly IOutputLog _outputLog;

        public PreviousExecutionOutputLogAdapter(IOutputLog outputLog)
        {
            _outputLog = outputLog;
        }

        /// <summary>
        /// Reads the metadata twice: once for the full location path with file name, and once for
        /// the custom CorrelationId entry. Both values then go through the same lookup that the
        /// string overload uses.
        /// </summary>
        public IFileLog TryGetFileLog(Mimedor.Templates.ITemplate template)
        {
            // CorrelationId is null when the template metadata lacks one.
            return TryGetFileLogCore(template.GetMetadata().GetFullLocationPathWithFileName(),
                template.GetMetadata().CustomMetadata.TryGetValue("CorrelationId", out var correlationId)
                ? correlationId
                : null);
        }

        /// <summary>
        /// Passes its arguments through unchanged, so a null correlationId reaches the output log
        /// as it is.
        /// </summary>
        public IFileLog TryGetFileLog(string filePath, string correlationId)
        {
            return TryGetFileLogCore(filePath, correlationId);
        }

        private FileLog TryGetFileLogCore(string path, string correlationId)
        {
            // Null when no earlier run recorded this file; otherwise the record is copied into a
            // FileLog.
            return !_outputLog.TryGetPreviousFile(correlationId, path, out var previousFile)
                ? null
                : new FileLog(previousFile.FullPath, previousFile.IsIgnored, previousFile.CorrelationId,
                    previousFile.ProjectId, previousFile.TemplateVersion, previousFile.OverwriteBehaviour);
        }

        /// <summary>
        /// All six values are set once in the constructor and exposed only through get-only
        /// properties, so callers cannot change the returned record.
        /// </summary>
        private class FileLog : IFileLog
        {
            public FileLog(string filePath,
                bool isIgnored,
                string? correlationId,
                string? projectId,
                string? templateVersion,
                Mimedor.Templates.OverwriteBehaviour overwriteBehaviour)
            {
                FilePath = filePath;
                IsIgnored = isIgnored;
                CorrelationId = correlationId;
                ProjectId = projectId;
                TemplateVersion = templateVersion;
                OverwriteBehaviour = overwriteBehaviour;
            }

            public string FilePath { get; }
            public bool IsIgnored { get; }
            public string? CorrelationId { get; }
            public string? ProjectId { get; }
            public string? TemplateVersion { get; }
            public Mimedor.Templates.OverwriteBehaviour OverwriteBehaviour { get; }
        }
    }
}
