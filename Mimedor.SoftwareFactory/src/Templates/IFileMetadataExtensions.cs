/*
 * Builds file names and paths from template file metadata, and can wrap metadata in a view whose
 * path members pass through EnsureUsesForwardSlashPathSeparator. The path helpers join pieces with
 * "/" and pass the result through the same method.
 */
using Mimedor.BralaVo.CrossPlatform.IO;
using System.Collections.Generic;
using Mimedor.Templates;

namespace Mimedor.SoftwareFactory.Templates
{
    public static class IFileMetadataExtensions
    {
        /// <summary>
        /// Name Foo with extension cs gives Foo.cs. A blank or whitespace extension gives just Foo,
        /// with no trailing dot.
        /// </summary>
        public static string FileNameWithExtension(this IFileMetadata fm)
        {
            return string.IsNullOrWhiteSpace(fm.FileExtension) ? fm.FileName : fm.FileName + "." + fm.FileExtension;
        }

        public static string GetFullLocationPathWithFileName(this IFileMetadata fm)
        {
            return (fm.GetFullLocationPath() + "/" + fm.FileNameWithExtension()).EnsureUsesForwardSlashPathSeparator();
        }

        /// <summary>
        /// An empty relative path gives just the file name, with no leading slash. Otherwise
        /// src/Models and Foo.cs give src/Models/Foo.cs.
        /// </summary>
        public static string GetRelativeFilePathWithFileName(this IFileMetadata fm)
        {
            var relativeFilePath = fm.GetRelativeFilePath();
            return string.IsNullOrWhiteSpace(relativeFilePath)
                ? fm.FileNameWithExtension().EnsureUsesForwardSlashPathSeparator()
                : (relativeFilePath + "/" + fm.FileNameWithExtension()).EnsureUsesForwardSlashPathSeparator();
        }

        public static IFileMetadata NormalizePaths(this IFileMetadata fileMetadata)
        {
            return new NormalizedMetadata(fileMetadata);
        }

        /// <summary>
        /// Reads through to the wrapped metadata on every access, so it reflects later changes to
        /// it. Only FileName, LocationInProject and the two path methods go through the separator
        /// method.
        /// </summary>
        private class NormalizedMetadata : IFileMetadata
        {
            private readonly IFileMetadata _fileMetadata;

            public NormalizedMetadata(IFileMetadata fileMetadata)
            {
                _fileMetadata = fileMetadata;
            }

            public string CodeGenType => _fileMetadata.CodeGenType;

            public string FileExtension => _fileMetadata.FileExtension;

            public OverwriteBehaviour OverwriteBehaviour => _fileMetadata.OverwriteBehaviour;

            public string FileName
            {
                get => _fileMetadata.FileName.EnsureUsesForwardSlashPathSeparator();
                // Setters throw NotSupportedException, so this view cannot be used to change the
                // name or location.
                set => throw new System.NotSupportedException();
            }

            public string LocationInProject
            {
                get => _fileMetadata.LocationInProject.EnsureUsesForwardSlashPathSeparator();
                set => throw new System.NotSupportedException();
            }

            public string GetFullLocationPath()
            {
                return _fileMetadata.GetFullLocationPath().EnsureUsesForwardSlashPathSeparator();
            }

            public string GetRelativeFilePath()
            {
                return _fileMetadata.GetRelativeFilePath().EnsureUsesForwardSlashPathSeparator();
            }

            public IDictionary<string, string> CustomMetadata => _fileMetadata.CustomMetadata;
        }
    }
}
