/*
 * Change describes one pending file change: target and previous paths, new content and template
 * output, plus callbacks that apply the change or refresh the previous template output. Reads of
 * the previous file are cached behind one lock object and are shared by the existence check, the
 * content read and the statistics pass. TryUpdateStats diffs the previous text against Content to
 * fill Insertions and Deletions, and ChangeContent clears its up-to-date flag so the diff is
 * recomputed. IsSameAsExistingFile builds on these statistics, or on a byte comparison for
 * BinaryChange.
 */
using System;
using System.Linq;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.CrossPlatform.IO;
using FileSystem = Mimedor.BralaVo.Agent.Persistence.FileSystem;

#nullable enable

namespace Mimedor.SoftwareFactory.Engine.ChangeManagement
{
    internal class Change : IChange
    {
        private readonly object _lock = new();
        /// <summary>
        /// Null means the file has not been checked yet; after the first check the result is kept
        /// for the object's lifetime, even if the file appears or disappears later.
        /// </summary>
        private bool? _previousFilePathExists;
        private string? _previousFilePathContent;
        private readonly Action<Change>? _updatePreviousTemplateOutput;
        private readonly Action<Change> _performChange;
        private bool _statsUpToDate;

        public Change(
            string correlationId,
            string filePath,
            string previousFilePath,
            string content,
            string templateOutput,
            string context,
            string changeType,
            HasDestructiveChanges? hasDestructiveChanges,
            Action<Change>? updatePreviousMethod,
            Action<Change> performChangeMethod)
        {
            CorrelationId = correlationId;
            // Each instance gets a fresh id, so two changes built from the same arguments are
            // still told apart.
            Id = Guid.NewGuid().ToString();
            FilePath = PathHelper.EnsureUsesForwardSlashPathSeparator(filePath, true);
            PreviousFilePath = PathHelper.EnsureUsesForwardSlashPathSeparator(previousFilePath, true);
            Content = content;
            TemplateOutput = templateOutput;
            Context = context;
            ChangeType = changeType;
            HasDestructiveChanges = hasDestructiveChanges;
            _updatePreviousTemplateOutput = updatePreviousMethod;
            _performChange = performChangeMethod;
        }

        public string CorrelationId { get; }
        public string FilePath { get; }
        public string PreviousFilePath { get; }
        public string Content { get; private set; }
        public string TemplateOutput { get; private set; }
        public string Context { get; }
        internal string ChangeType { get; }
        public int? Insertions { get; set; }
        public int? Deletions { get; set; }
        public int? TotalLines { get; set; }
        public int? TotalCharacters { get; set; }
        public string Id { get; }
        public HasDestructiveChanges? HasDestructiveChanges { get; set; }

        internal void PerformChange()
        {
            _performChange(this);
        }

        internal void UpdatePreviousTemplateOutput()
        {
            // The refresh callback is optional; when none was supplied this call does nothing.
            _updatePreviousTemplateOutput?.Invoke(this);
        }

        public void ChangeContent(string content, string templateOutput)
        {
            Content = content;
            TemplateOutput = templateOutput;

            lock (_lock)
            {
                // Clearing the flag under the lock forces the next TryUpdateStats to rediff
                // instead of returning early.
                _statsUpToDate = false;
            }
            TryUpdateStats();
        }

        public bool PreviousFilePathExists()
        {
            lock (_lock)
            {
                return _previousFilePathExists ??= FileSystem.Exists(PreviousFilePath);
            }
        }

        public string? GetPreviousFilePathContent()
        {
            if (!PreviousFilePathExists())
            {
                return null;
            }

            lock (_lock)
            {
                // TryUpdateStats calls this while it already holds _lock; Monitor locks are
                // re-entrant on the same thread, so the nested lock does not block.
                return _previousFilePathContent ??= FileSystem.ReadAllText(PreviousFilePath);
            }
        }

        public bool IsSameAsExistingFile()
        {
            if (FilePath != PreviousFilePath)
            {
                return false;
            }

            // A missing previous file yields a null array here, which the span comparison treats
            // as empty.
            if (this is BinaryChange binary)
            {
                return binary.BinaryContent.AsSpan().SequenceEqual(binary.GetPreviousFilePathBinaryContent());
            }

            TryUpdateStats();
            // A change counts as identical only when the paths match and the diff finds no
            // inserted and no deleted lines.
            return Deletions == 0 && Insertions == 0;
        }

        public virtual void TryUpdateStats()
        {
            lock (_lock)
            {
                if (_statsUpToDate)
                {
                    return;
                }

                // The flag is set before the work, so a second call during or after this pass
                // returns at once.
                _statsUpToDate = true;

                var oldContent = GetPreviousFilePathContent();
                if (oldContent == Content)
                {
                    // No need to diff if no changes
                    Insertions = 0;
                    Deletions = 0;
                    return;
                }

                // Both sides are trimmed and normalised to "\n" endings so line-ending and outer
                // whitespace differences do not count; for example, a missing previous file with
                // Content "a\r\nb" diffs an empty string against "a\nb".
                var result = Diff.DiffText(oldContent?.Trim().ReplaceLineEndings("\n") ?? string.Empty, Content?.Trim().ReplaceLineEndings("\n") ?? string.Empty, true, true, false);

                Insertions = result.Sum(s => s.insertedB);
                Deletions = result.Sum(s => s.deletedA);
            }
        }
    }
}
