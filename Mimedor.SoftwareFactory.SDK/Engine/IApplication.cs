using System;
using System.Collections.Generic;
using Mimedor.Configuration;
using Mimedor.Eventing;
using Mimedor.Metadata.Models;

namespace Mimedor.Engine;

/// <summary>
/// The application being generated, as registrations, templates and factory extensions see it.
/// </summary>
public interface IApplication
{
    string Id { get; }
    string Name { get; }
    string SolutionName { get; }
    string Description { get; }
    IIconModel Icon { get; }
    IEnumerable<IOutputTarget> OutputTargets { get; }
    [Obsolete("Obsolete. This will be removed in Mimedor Architect version 4.0.0, please see the XML documentation comments for additional information.")]
    IEnumerable<IProject> Projects { get; }
    string RootLocation { get; }
    /// <summary>
    /// The absolute folder generated files go under, from the application's output location.
    /// </summary>
    string OutputRootDirectory { get; }
    IChanges ChangeManager { get; }
    IMetadataManager MetadataManager { get; }
    IFileSystem FileSystem { get; }
    IApplicationSettingsProvider Settings { get; }
    IApplicationEventDispatcher EventDispatcher { get; }
    IPluginConfigurationReader Config { get; }
    IEnumerable<IMimedorInstalledModule> InstalledModules { get; }
    IExecutionOutputLog GetPreviousExecutionLog();
    string GetSolutionPath();
}
