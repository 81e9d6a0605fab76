/*
 * Describes a module plugin by id and version, the client versions it supports as one string, and
 * its files.
 */
using System.Collections.Generic;

namespace Mimedor.SoftwareFactory.Configuration
{
    public interface IModulePluginInfo
    {
        string Id { get; }
        string Version { get; }
        string SupportedClientVersions { get; }
        IEnumerable<IModuleFile> Files { get; }
    }
}
