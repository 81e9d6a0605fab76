/*
 * Holds a nested template that can always run and simply returns the content it was built with,
 * together with file metadata derived from one file path.
 */
using System;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.Templates;

namespace Mimedor.SoftwareFactory.Engine;

internal partial class SimpleTemplateOutput : ITemplateOutput
{
    private partial class FakeTemplate : ITemplate
    {
        public FakeTemplate(string filename, string content)
        {
            _content = content;
            // The path is split into directory, name and extension, and TrimStart drops leading
            // dots so ".cs" is stored as "cs". The project location is empty, and the file is
            // always overwritten.
            _fileMetadata = new FileMetadata(
                overwriteBehaviour: OverwriteBehaviour.Always,
                codeGenType: "Basic",
                rootLocation: Path.GetDirectoryName(filename),
                locationInProject: "",
                fileName: Path.GetFileNameWithoutExtension(filename),
                fileExtension: Path.GetExtension(filename).TrimStart('.')
            );
        }

        public IFileMetadata GetMetadata()
        {
            return _fileMetadata;
        }

        public bool CanRunTemplate()
        {
            return true;
        }

        public string RunTemplate()
        {
            return _content;
        }
    }
}
