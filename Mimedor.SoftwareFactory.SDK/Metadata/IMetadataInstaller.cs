using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimedor.Metadata;

/// <summary>
/// Installs metadata settings files (*.installation.settings / *.installation.config) into the
/// designers of the application saved at applicationFilePath; module tasks reach the agent's
/// installer through it.
/// </summary>
public interface IMetadataInstaller
{
    Task InstallFromFolder(string applicationFilePath, string folder, IDictionary<string, string> fieldDictionary, Func<string, Task> logInfo);

    Task InstallFromFile(string applicationFilePath, string metadataFilePath, IDictionary<string, string> fieldDictionary, Func<string, Task> logInfo);
}
