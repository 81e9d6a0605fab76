/*
 * Declares a log of generated files keyed by correlation id and path. Entries are added from
 * read-only output files, previous entries and ignore notes are looked up with Try methods, and
 * files can be ignored or unignored. Files no longer generated can be listed, and Save persists
 * the log. IOutputLogFile adds settable relative and full paths to a file log entry.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Mimedor.Engine;

namespace Mimedor.SoftwareFactory
{
    /// <summary>
    /// IO access to mimedor.manager.json contents.
    /// </summary>
    public interface IOutputLog
    {
        void AddEntry(IReadOnlyOutputFile outputFile);
        /// <summary>
        /// NotNullWhen(true) tells nullable analysis that file is non-null only when the method
        /// returns true.
        /// </summary>
        bool TryGetPreviousFile(string correlationId, string path, [NotNullWhen(true)] out IOutputLogFile file);
        bool TryGetIsIgnored(string correlationId, string path, out string isIgnoredNotes);
        IEnumerable<IOutputLogFile> GetFilesNoLongerBeingGenerated();

        void Save();

        IReadOnlyList<IOutputLogFile> GetAll();

        void Ignore(string correlationId, string path, string notes);

        void Unignore(string correlationId, string path);
    }

    public interface IOutputLogFile : IFileLog
    {
        string RelativePath { get; set; }
        string FullPath { get; set; }
    }
}
