/*
 * An immutable pair of source and destination paths, set once through the constructor and
 * read-only afterwards.
 */
namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    public class FileEntry
    {
        public FileEntry(string sourcePath, string destinationPath)
        {
            SourcePath = sourcePath;
            DestinationPath = destinationPath;
        }

        public string SourcePath { get; }
        public string DestinationPath { get; }
    }
}
