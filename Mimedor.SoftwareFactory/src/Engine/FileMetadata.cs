using System.Collections.Generic;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.Templates;

namespace Mimedor.SoftwareFactory.Engine;

/// <summary>
/// A template instance's file metadata: the file goes in LocationInProject under the root
/// location (an output target's location, or the application's output root).
/// </summary>
public class FileMetadata : IFileMetadata
{
    private readonly string _rootLocation;

    public FileMetadata(
        OverwriteBehaviour overwriteBehaviour,
        string codeGenType,
        string rootLocation,
        string locationInProject,
        string fileName,
        string fileExtension)
    {
        OverwriteBehaviour = overwriteBehaviour;
        CodeGenType = codeGenType;
        _rootLocation = rootLocation;
        LocationInProject = locationInProject;
        FileName = fileName;
        FileExtension = fileExtension;
    }

    public string CodeGenType { get; }
    public string FileExtension { get; }
    public OverwriteBehaviour OverwriteBehaviour { get; }
    public string FileName { get; set; }
    public string LocationInProject { get; set; }
    public IDictionary<string, string> CustomMetadata { get; } = new Dictionary<string, string>();

    /// <summary>
    /// The absolute folder, e.g. root "/ws/app/out" with location "Domain/../Api" gives
    /// "/ws/app/out/Api".
    /// </summary>
    public string GetFullLocationPath()
    {
        return Path.GetFullPath(Path.Combine(_rootLocation, LocationInProject ?? string.Empty));
    }

    /// <summary>
    /// The folder relative to the root location.
    /// </summary>
    public string GetRelativeFilePath()
    {
        return LocationInProject;
    }
}
