/*
 * Tracks which files the generator wrote in the current run against those recorded from the
 * previous run, so that files no longer generated and files the user has chosen to ignore can be
 * recognised. The constructor loads previous entries from up to three persisted sources (a legacy
 * log, the current log and a config of ignored and once-off states) into two indexes, one keyed by
 * correlation id and one by output-relative path. AddEntry fills a matching pair of current-run
 * indexes and copies each file's ignored state from its previous match. Save writes the current
 * entries back, and Ignore and Unignore update both sets and persist the previous set at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.Metadata.Models;
using Mimedor.SoftwareFactory.Templates;
using Mimedor.Templates;
using Mimedor.Templates.Interfaces;
using ITemplate = Mimedor.Templates.ITemplate;
using PersistedOutputLogFile = Mimedor.BralaVo.Agent.Persistence.Output.OutputLogFile;
using PersistedOutputLogFileModel = Mimedor.BralaVo.Agent.Persistence.Output.OutputLogFileModel;

namespace Mimedor.SoftwareFactory
{
    public class OutputLog : IOutputLog
    {
        /// <summary>
        /// Set by the static constructor: true on Windows and macOS, false elsewhere.
        /// </summary>
        private static readonly bool IgnoreCase;
        /// <summary>
        /// Used by all four dictionaries, so on Windows and macOS "src/Foo.cs" and "src/foo.cs" are
        /// the same key, and so are correlation ids that differ only in case.
        /// </summary>
        public static readonly StringComparer PathComparer;

        private readonly ApplicationPersistable _application;
        private readonly string _fullOutputPath;
        private readonly string _applicationDirectoryPath;

        /// <summary>
        /// Current-run indexes, filled only by AddEntry; path keys always use forward slashes
        /// because OutputLogFile normalizes them.
        /// </summary>
        private readonly Dictionary<string, OutputLogFile> _filesByCorrelationId = new(PathComparer);
        private readonly Dictionary<string, OutputLogFile> _filesByRelativePath = new(PathComparer);

        /// <summary>
        /// Previous-run indexes; when two loaded entries share a path or correlation id, the first
        /// one added is kept.
        /// </summary>
        private readonly Dictionary<string, OutputLogFile> _previousFilesByCorrelationId = new(PathComparer);
        private readonly Dictionary<string, OutputLogFile> _previousFilesByRelativePath = new(PathComparer);

        public OutputLog(ISolutionContext solutionContext)
        {
            _application = solutionContext.Application;
            _fullOutputPath = _application.GetOutputLocation();
            _applicationDirectoryPath = _application.DirectoryPath;
            Load();
        }

        /// <summary>
        /// The order of sources matters: TryAddToPrevious keeps the first entry for a path or
        /// correlation id, so legacy entries win over current-format ones. Config entries are added
        /// only for unseen paths, but their ignored state is applied to whatever entry already
        /// holds that path.
        /// </summary>
        private void Load()
        {
            _filesByRelativePath.Clear();
            _filesByCorrelationId.Clear();
            _previousFilesByRelativePath.Clear();
            _previousFilesByCorrelationId.Clear();

            // A null result from any TryLoad skips that source, so a fresh application starts with
            // empty previous indexes.
            var legacyOutput = LegacyOutputLogPersistable.TryLoad(_application.AbsolutePath);
            if (legacyOutput != null)
            {
                foreach (var file in legacyOutput.Files)
                {
                    TryAddToPrevious(FromLegacyFile(file));
                }
            }

            var currentOutput = OutputLogPersistable.TryLoad(_application.AbsolutePath);
            if (currentOutput != null)
            {
                foreach (var file in currentOutput.Files)
                {
                    TryAddToPrevious(ToFile(file));
                }
            }

            var ignoresAndDefines = OutputConfigPersistable.TryLoad(_application.AbsolutePath);
            if (ignoresAndDefines != null)
            {
                foreach (var file in ignoresAndDefines.Files)
                {
                    // The lookup uses the config path as stored.
                    if (!_previousFilesByRelativePath.TryGetValue(file.RelativePath, out var outputLogFile))
                    {
                        outputLogFile = FromConfigFile(file);
                        TryAddToPrevious(outputLogFile);
                    }

                    // State is a semicolon-separated list such as "ignored;once-off-generated";
                    // only "ignored" is checked here, and it can set the flag but never clears one
                    // already loaded from a legacy entry.
                    if ((file.State ?? string.Empty).Split(';').Contains("ignored"))
                    {
                        outputLogFile.IsIgnored = true;
                        outputLogFile.IsIgnoredNotes = file.IsIgnoredNotes;
                    }
                }
            }
        }

        /// <summary>
        /// Skips the entry when its path, or its correlation id if non-null, is already indexed.
        /// This keeps the two dictionaries in step: an entry is in both or neither, except that an
        /// entry with a null correlation id is indexed by path alone.
        /// </summary>
        private void TryAddToPrevious(OutputLogFile previousOutputLogFile)
        {
            if (_previousFilesByRelativePath.ContainsKey(previousOutputLogFile.RelativePath) ||
                previousOutputLogFile.CorrelationId is not null && _previousFilesByCorrelationId.ContainsKey(previousOutputLogFile.CorrelationId))
            {
                return;
            }

            _previousFilesByRelativePath.Add(previousOutputLogFile.RelativePath, previousOutputLogFile);
            if (previousOutputLogFile.CorrelationId is not null)
            {
                _previousFilesByCorrelationId.Add(previousOutputLogFile.CorrelationId, previousOutputLogFile);
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate key, so each path and each
        /// non-null correlation id may be added only once per run.
        /// </summary>
        private void AddToCurrent(OutputLogFile outputLogFile)
        {
            _filesByRelativePath.Add(outputLogFile.RelativePath, outputLogFile);
            if (outputLogFile.CorrelationId is not null)
            {
                _filesByCorrelationId.Add(outputLogFile.CorrelationId, outputLogFile);
            }
        }

        /// <summary>
        /// Legacy entries store paths relative to the application directory; GetPath turns these
        /// into a full path and an output-relative path.
        /// </summary>
        private OutputLogFile FromLegacyFile(LegacyOutputLogPersistable.FileLog file) => new(
            fullPath: GetPath(PathType.Full, PathType.RelativeToApplication, file.ApplicationRelativeFilePath),
            relativePath: GetPath(PathType.RelativeToOutput, PathType.RelativeToApplication, file.ApplicationRelativeFilePath),
            relativePathToApplicationConfig: file.ApplicationRelativeFilePath,
            templateVersion: file.TemplateVersion!,
            projectId: file.ProjectId!,
            projectRelativePath: file.ProjectRelativeFilePath,
            correlationId: file.CorrelationId!,
            overwriteBehaviour: file.OverwriteBehaviour,
            isIgnored: file.IsIgnored,
            isIgnoredNotes: file.IsIgnoredNotes);

        /// <summary>
        /// Current-format entries store output-relative paths and carry no project-relative path or
        /// ignored state; Load restores the ignored flag afterwards from the config source.
        /// </summary>
        private OutputLogFile ToFile(PersistedOutputLogFile file) => new(
            fullPath: GetPath(PathType.Full, PathType.RelativeToOutput, file.RelativePath),
            relativePath: file.RelativePath,
            relativePathToApplicationConfig: GetPath(PathType.RelativeToApplication, PathType.RelativeToOutput, file.RelativePath),
            templateVersion: file.TemplateVersion!,
            projectId: file.ProjectId!,
            projectRelativePath: null,
            correlationId: file.CorrelationId!,
            overwriteBehaviour: file.OverwriteBehaviour,
            isIgnored: false,
            isIgnoredNotes: null);

        /// <summary>
        /// Exposes the private lookup through the interface; the result is the previous-run entry,
        /// found by correlation id first and then by path.
        /// </summary>
        bool IOutputLog.TryGetPreviousFile(string correlationId, string path, [NotNullWhen(true)] out IOutputLogFile? file)
        {
            if (!TryGetPreviousFile(correlationId, path, out var outputLogFile))
            {
                file = null;
                return false;
            }

            file = outputLogFile;
            return true;
        }

        /// <summary>
        /// Returns true only when a previous entry exists and is flagged ignored; the notes
        /// returned may still be null.
        /// </summary>
        public bool TryGetIsIgnored(string correlationId, string path, out string? isIgnoredNotes)
        {
            if (!TryGetPreviousFile(correlationId, path, out var previousFile) ||
                !previousFile.IsIgnored)
            {
                isIgnoredNotes = null;
                return false;
            }

            isIgnoredNotes = previousFile.IsIgnoredNotes;
            return true;
        }

        /// <summary>
        /// Lazily evaluated: each previous entry is checked against the current set at enumeration
        /// time, so the result reflects entries added up to that point.
        /// </summary>
        public IEnumerable<IOutputLogFile> GetFilesNoLongerBeingGenerated()
        {
            return _previousFilesByRelativePath.Values.Where(file => !TryGetFile(file.CorrelationId, file.RelativePath, out _));
        }

        /// <summary>
        /// Persists only the current-run entries, so previous entries not generated in this run
        /// drop out of the saved log.
        /// </summary>
        public void Save()
        {
            SaveCore(_filesByRelativePath.Values);
        }

        /// <summary>
        /// Always writes the current-format log. The legacy log is rewritten only if its file
        /// already exists. The config is written when any entry has a state, or when the config
        /// file already exists, so a config that no longer has any states is rewritten without
        /// items instead of being left behind.
        /// </summary>
        private void SaveCore(IReadOnlyCollection<OutputLogFile> files)
        {
            new OutputLogPersistable(_application.AbsolutePath) { Files = files.Select(file => new PersistedOutputLogFile
                {
                    RelativePath = file.RelativePath,
                    TemplateVersion = file.TemplateVersion,
                    ProjectId = file.ProjectId,
                    CorrelationId = file.CorrelationId,
                    OverwriteBehaviour = file.OverwriteBehaviour,
                    Models = file.Models.Select(model => new PersistedOutputLogFileModel
                    {
                        Id = model.Id,
                        Description = model.Description,
                        LocationType = model.LocationType,
                        LocationValue = model.LocationValue
                    }).ToArray()
                }).ToArray() }.Save();

            if (FileSystem.Exists(LegacyOutputLogPersistable.GetPath(_application.AbsolutePath)))
            {
                new LegacyOutputLogPersistable(_application.AbsolutePath) { ApplicationId = _application.Id, Files = files.Select(file => new LegacyOutputLogPersistable.FileLog
                {
                    ProjectId = file.ProjectId!,
                    ProjectRelativeFilePath = file.ProjectRelativePath,
                    CorrelationId = file.CorrelationId!,
                    OverwriteBehaviour = file.OverwriteBehaviour,
                    ApplicationRelativeFilePath = file.RelativePathToApplicationConfig,
                    TemplateVersion = file.TemplateVersion,
                    IsIgnored = file.IsIgnored,
                    IsIgnoredNotes = file.IsIgnoredNotes
                }).ToArray() }.Save();
            }

            // Entries that are neither ignored nor once-off get a null state and are left out of
            // the config.
            var ignoresAndDefines = files
                .Select(ToConfigFile)
                .Where(x => x.State is not null)
                .ToArray();

            if (ignoresAndDefines.Length != 0 || FileSystem.Exists(OutputConfigPersistable.GetPath(_application.AbsolutePath)))
            {
                new OutputConfigPersistable(_application.AbsolutePath) { Files = ignoresAndDefines }
                    .Save();
            }

            // Derives a sibling file from the application file name, e.g. "/work/App.config" gives
            // "/work/App.ignored.xml", and deletes it on every save where it exists.
            var ignoresPath = Path.Combine(Path.GetDirectoryName(_application.AbsolutePath)!, Path.GetFileNameWithoutExtension(_application.AbsolutePath) + ".ignored.xml");
            if (FileSystem.Exists(ignoresPath))
            {
                FileSystem.Delete(ignoresPath);
            }
        }

        /// <summary>
        /// Builds the config item. States are sorted, so a file that is both ignored and once-off
        /// always gets "ignored;once-off-generated". Notes are kept only while the file is ignored.
        /// </summary>
        private static OutputConfigPersistable.FileItem ToConfigFile(OutputLogFile file)
        {
            var state = new List<string>();
            if (file.IsIgnored)
                state.Add("ignored");
            if (file.OverwriteBehaviour == OverwriteBehaviour.OnceOff)
                state.Add("once-off-generated");

            return new OutputConfigPersistable.FileItem
            {
                RelativePath = file.RelativePath,
                State = state.Count > 0
                    ? string.Join(';', state.Order())
                    : null,
                IsIgnoredNotes = file.IsIgnored ? file.IsIgnoredNotes : null
            };
        }

        /// <summary>
        /// Config entries have no template version, project or correlation id, so later lookups can
        /// match them only by path; the overwrite behaviour is OnceOff when "once-off-generated" is
        /// listed and Always otherwise.
        /// </summary>
        private OutputLogFile FromConfigFile(OutputConfigPersistable.FileItem file)
        {
            var state = (file.State ?? string.Empty).Split(';');
            return new OutputLogFile(
                fullPath: GetPath(PathType.Full, PathType.RelativeToOutput, file.RelativePath),
                relativePath: file.RelativePath,
                relativePathToApplicationConfig: GetPath(PathType.RelativeToApplication, PathType.RelativeToOutput, file.RelativePath),
                templateVersion: null,
                projectId: null,
                projectRelativePath: null,
                correlationId: null,
                overwriteBehaviour: state.Contains("once-off-generated") ? OverwriteBehaviour.OnceOff : OverwriteBehaviour.Always,
                isIgnored: state.Contains("ignored"),
                isIgnoredNotes: file.IsIgnoredNotes);
        }

        /// <summary>
        /// Returns a snapshot array, so later AddEntry calls do not change a list already handed
        /// out.
        /// </summary>
        public IReadOnlyList<IOutputLogFile> GetAll()
        {
            return _filesByRelativePath.Values.ToArray();
        }

        /// <summary>
        /// The file must already be in the current run, found by correlation id or path, or this
        /// throws. The flag is set on the current entry and on the previous entry, creating a
        /// previous copy if none exists. Then the previous set, not the current one, is written
        /// straight away.
        /// </summary>
        public void Ignore(string correlationId, string path, string notes)
        {
            if (!TryGetFile(correlationId, path, out var outputLogFile))
            {
                throw new Exception("Could not find file for " + correlationId);
            }

            outputLogFile.IsIgnored = true;
            outputLogFile.IsIgnoredNotes = notes;

            if (!TryGetPreviousFile(correlationId, path, out var previousLogFile))
            {
                // Add to the previous files
                previousLogFile = new OutputLogFile(
                    fullPath: outputLogFile.FullPath,
                    relativePath: outputLogFile.RelativePath,
                    relativePathToApplicationConfig: outputLogFile.RelativePathToApplicationConfig,
                    templateVersion: outputLogFile.TemplateVersion,
                    projectId: outputLogFile.ProjectId,
                    projectRelativePath: outputLogFile.ProjectRelativePath,
                    correlationId: outputLogFile.CorrelationId,
                    overwriteBehaviour: outputLogFile.OverwriteBehaviour,
                    isIgnored: true,
                    isIgnoredNotes: notes);
                // Adds a separate object, so later flag changes must be applied to the current and
                // previous entries independently, as Unignore does.
                TryAddToPrevious(previousLogFile);
            }
            else
            {
                previousLogFile.IsIgnored = true;
                previousLogFile.IsIgnoredNotes = notes;
            }

            // Writing the previous set keeps the ignored state on disk without waiting for Save; a
            // later Save overwrites it with the current set, which carries the same flag.
            SaveCore(_previousFilesByRelativePath.Values);
        }

        /// <summary>
        /// Like Ignore, this throws when the file is not in the current run. The file is written
        /// only when a previous entry existed to clear.
        /// </summary>
        public void Unignore(string correlationId, string path)
        {
            if (!TryGetFile(correlationId, path, out var outputLogFile))
            {
                throw new Exception("Could not find file for " + correlationId);
            }

            outputLogFile.IsIgnored = false;
            outputLogFile.IsIgnoredNotes = null;

            if (!TryGetPreviousFile(correlationId, path, out var previousLogFile))
            {
                return;
            }

            previousLogFile.IsIgnored = false;
            previousLogFile.IsIgnoredNotes = null;
            SaveCore(_previousFilesByRelativePath.Values);
        }

        /// <summary>
        /// Looks up by correlation id first and falls back to path. A full path is made relative to
        /// the output folder and backslashes become slashes, e.g. output "C:\out" and path
        /// "C:\out\src\A.cs" give the key "src/A.cs". Passing neither value throws.
        /// </summary>
        private bool TryGetPreviousFile(string? correlationId, string? path, [NotNullWhen(true)] out OutputLogFile? file)
        {
            if (correlationId is null && path is null)
            {
                throw new InvalidOperationException("Both correlationId and path were null");
            }
            if (correlationId is not null && _previousFilesByCorrelationId.TryGetValue(correlationId, out file))
            {
                return true;
            }
            if (path is null)
            {
                file = null;
                return false;
            }

            // A path that is not fully qualified is assumed to be relative to the output folder
            // already.
            var relativePath = Path.IsPathFullyQualified(path)
                ? Path.GetRelativePath(_fullOutputPath, path)
                : path;

            if (_previousFilesByRelativePath.TryGetValue(relativePath.Replace('\\', '/'), out file))
            {
                return true;
            }

            file = null;
            return false;
        }

        /// <summary>
        /// Mirrors TryGetPreviousFile over the current-run indexes; both must resolve paths the
        /// same way for the current and previous sets to line up.
        /// </summary>
        private bool TryGetFile(string? correlationId, string? path, [NotNullWhen(true)] out OutputLogFile? file)
        {
            if (correlationId is null && path is null)
            {
                throw new InvalidOperationException("Both correlationId and path were null");
            }
            if (correlationId is not null && _filesByCorrelationId.TryGetValue(correlationId, out file))
            {
                return true;
            }
            if (path is null)
            {
                file = null;
                return false;
            }

            var relativePath = Path.IsPathFullyQualified(path)
                ? Path.GetRelativePath(_fullOutputPath, path)
                : path;

            if (_filesByRelativePath.TryGetValue(relativePath.Replace('\\', '/'), out file))
            {
                return true;
            }

            file = null;
            return false;
        }

        /// <summary>
        /// Records a generated file for this run. Its ignored flag and notes come from the previous
        /// entry matched by correlation id or path, so an ignore survives from one run to the next.
        /// ProjectId and the project-relative path are null when the file has no output target.
        /// </summary>
        public void AddEntry(IReadOnlyOutputFile outputFile)
        {
            var relativePath = GetPath(PathType.RelativeToOutput, PathType.Full, outputFile.TargetFilePath);
            // The boolean result is not needed; previousFile stays null when nothing matches.
            TryGetPreviousFile(outputFile.CorrelationId, relativePath, out var previousFile);

            var newItem = new OutputLogFile(
                fullPath: outputFile.TargetFilePath,
                relativePath: relativePath,
                relativePathToApplicationConfig: GetPath(PathType.RelativeToApplication, PathType.Full, outputFile.TargetFilePath),
                templateVersion: outputFile.TemplateVersion,
                projectId: outputFile.OutputTarget?.Id!,
                projectRelativePath: outputFile.OutputTarget is not null
                    ? outputFile.FileMetadata.GetRelativeFilePathWithFileName()
                    : null,
                correlationId: outputFile.CorrelationId,
                overwriteBehaviour: outputFile.FileMetadata.OverwriteBehaviour,
                isIgnored: previousFile?.IsIgnored ?? false,
                isIgnoredNotes: previousFile?.IsIgnoredNotes);

            // A template that exposes metadata correlations records one model per correlation.
            // Otherwise, a template with a metadata model records that model's id. Any other
            // template records no models. Because the correlation case comes first, a template
            // that has both records only its correlations.
            switch (outputFile.Template)
            {
                case IHasMetadataCorrelations correlatable:
                    foreach (var correlation in correlatable.MetadataCorrelations)
                    {
                        newItem.Models.Add(new OutputLogFileModel
                        {
                            Id = correlation.Id,
                            LocationType = correlation.LocationType?.ToString(),
                            LocationValue = correlation.LocationValue,
                        });
                    }
                    break;
                case ITemplateWithModel { Model: IMetadataModel model }:
                    newItem.Models.Add(new OutputLogFileModel
                    {
                        Id = model.Id,
                    });
                    break;
            }

            // Throws if another entry this run already used the same relative path or correlation
            // id.
            AddToCurrent(newItem);
        }

        /// <summary>
        /// Converts between the three path forms by first resolving an absolute path and then
        /// re-expressing it. E.g. with application dir "C:\app" and output "C:\app\out", the
        /// application-relative "out\src\A.cs" becomes "C:\app\out\src\A.cs", then output-relative
        /// "src\A.cs". Because Path.Combine returns a rooted fromPath unchanged, an absolute path
        /// passes through any from value.
        /// </summary>
        private string GetPath(PathType type, PathType from, string fromPath)
        {
            var absolutePath = from switch
            {
                PathType.Full => fromPath,
                PathType.RelativeToApplication => Path.Combine(_applicationDirectoryPath, fromPath),
                PathType.RelativeToOutput => Path.Combine(_fullOutputPath, fromPath),
                _ => throw new ArgumentOutOfRangeException(nameof(from), from, null)
            };

            return type switch
            {
                PathType.Full => Path.GetFullPath(absolutePath),
                PathType.RelativeToApplication => Path.GetRelativePath(_applicationDirectoryPath, absolutePath),
                PathType.RelativeToOutput => Path.GetRelativePath(_fullOutputPath, absolutePath),
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        /// <summary>
        /// Runs before any instance is built, so PathComparer is ready when the instance
        /// dictionaries are initialised.
        /// </summary>
        static OutputLog()
        {
            IgnoreCase = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ||
                         RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
            PathComparer = IgnoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
        }

        private enum PathType
        {
            Full,
            RelativeToApplication,
            RelativeToOutput
        }

        /// <summary>
        /// Mutable entry used in both the current and previous sets. The constructor canonicalizes
        /// the full path and converts both relative paths to forward slashes so they match the
        /// dictionary keys.
        /// </summary>
        private class OutputLogFile : IOutputLogFile, IFileLog
        {
            /// <summary>
            /// Only AddEntry fills this; entries built while loading start empty because the
            /// loaders copy no models in.
            /// </summary>
            public List<OutputLogFileModel> Models { get; } = new();

            public OutputLogFile(string fullPath, string relativePath, string relativePathToApplicationConfig, string? templateVersion, string? projectId,
                string? projectRelativePath, string? correlationId, OverwriteBehaviour overwriteBehaviour, bool isIgnored, string? isIgnoredNotes)
            {
                FullPath = Path.GetFullPath(fullPath);
                RelativePath = relativePath.Replace('\\', '/');
                RelativePathToApplicationConfig = relativePathToApplicationConfig.Replace('\\', '/');
                TemplateVersion = templateVersion;
                ProjectId = projectId;
                ProjectRelativePath = projectRelativePath;
                CorrelationId = correlationId;
                OverwriteBehaviour = overwriteBehaviour;
                IsIgnored = isIgnored;
                IsIgnoredNotes = isIgnoredNotes;
            }

            public string FullPath { get; set; }
            public string RelativePath { get; set; }
            public string RelativePathToApplicationConfig { get; set; }
            public string? TemplateVersion { get; set; }
            public string? ProjectId { get; set; }
            public string? ProjectRelativePath { get; set; }
            public string? CorrelationId { get; set; }
            public OverwriteBehaviour OverwriteBehaviour { get; set; }
            public bool IsIgnored { get; set; }
            public string? IsIgnoredNotes { get; set; }

            /// <summary>
            /// IFileLog sees the canonical full path as its file path.
            /// </summary>
            string IFileLog.FilePath => FullPath;
        }

        /// <summary>
        /// Metadata linked to a generated file; LocationType holds the string form of the
        /// correlation's location type, or null when it has none.
        /// </summary>
        private class OutputLogFileModel
        {
            public string Id { get; set; }
            public string? Description { get; set; }
            public string? LocationType { get; set; }
            public string? LocationValue { get; set; }
        }
    }
}
