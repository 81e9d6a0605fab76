/*
 * Declares two asynchronous ways to install metadata into an application, from an in-memory zip
 * archive or from a folder, each taking a field dictionary and an async log callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.Services;

public interface IMetadataInstaller
{
    Task InstallFromArchive(ApplicationPersistable application, byte[] zipArchive,
        IDictionary<string, string> fieldDictionary, Func<string, Task> logInfo);

    Task InstallFromFolder(ApplicationPersistable application, string folder,
        IDictionary<string, string> fieldDictionary, Func<string, Task> logInfo);
}
