using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;

namespace Mimedor.BralaVo.Agent.Services.Api;

/// <summary>
/// Gives access to the open solution, its applications and their installed modules, along with the
/// paths where these are stored.
/// </summary>
public interface ISolutionContext
{
    /// <summary>
    /// Gets the repository for package files.
    /// </summary>    
    string RepositoryPath { get; }

    /// <summary>
    /// Gets the path used for the modules repository. Typically localized and not in source control.
    /// </summary>
    string ModulesRepositoryPath { get; }

    /// <summary>
    /// Path to solution directory on disk.
    /// </summary>
    string AbsoluteFilePath { get; }

    /// <summary>
    /// Gets the path to the directory for containing metadata for the solution.
    /// </summary>
    [System.Obsolete("Should not be needed any longer. Uses application references")]
    string MetadataPath { get; }

    /// <summary>
    /// Gets the path to the solution file.
    /// </summary>
    string SolutionPath { get; }

    /// <summary>
    /// Gets the solution persistable file.
    /// </summary>
    SolutionPersistable Solution { get; }

    /// <summary>
    /// The CurrentApp or null
    /// </summary>
    ApplicationPersistable Application { get; }

    /// <summary>
    /// Gets all applications in the solution.
    /// </summary>
    List<ApplicationPersistable> GetApplications();

    /// <summary>
    /// Returns <b>True</b> if a solution application with the id exists. Otherwise, <b>False</b>.
    /// </summary>
    bool HasApplication(string applicationId);

    /// <summary>
    /// Retrieves the application persistent file.
    /// </summary>
    /// <param name="applicationId">Application Id </param>
    /// <returns>Retrieves the application persistent file, if it exists.</returns>
    /// <exception cref="ApplicationException">Thrown if the application with the ID doesn't exist.</exception>
    /// <exception cref="PersistenceException">Thrown if something fails while loading the application.</exception>
    ApplicationPersistable GetApplication(string applicationId);

    /// <summary>
    /// Gets the application path to the persistence file.
    /// </summary>
    /// <param name="applicationId">Application Id.</param>
    /// <returns>Path to the applications persistence file.</returns>
    string GetApplicationPath(string applicationId);

    /// <summary>
    /// Gets the application directory.
    /// </summary>
    /// <param name="applicationId">Application Id.</param>
    /// <returns>Path to the directory of the application.</returns>
    string GetApplicationDirectory(string applicationId);

    /// <summary>
    /// Adds the specified application to the solution (if it doesn't already exist).
    /// </summary>
    /// <param name="application">Application to add to the solution.</param>
    /// <param name="solutionFolder">Solution folder UlId.</param>
    void AddApplicationReference(ApplicationPersistable application, string solutionFolder = null);

    /// <summary>
    /// Removes the application from the solution.
    /// </summary>
    /// <param name="applicationId">Application to remove from the solution.</param>
    void RemoveApplicationReference(string applicationId);

    /// <summary>
    /// Gets the relative path from the current context.
    /// </summary>
    /// <param name="path">The path.</param>
    string GetRelativePath(string path);

    /// <summary>
    /// Resolves the configuration of an installed module; when throwIfNotFound is false, a missing
    /// module does not raise an error.
    /// </summary>
    ModuleConfigurationPersistable GetModuleConfiguration(InstalledModule installedModule,
        bool throwIfNotFound = false);

    /// <summary>
    /// Returns configurations for all modules installed in the application; throwIfNotFound
    /// controls whether a missing one raises an error.
    /// </summary>
    List<ModuleConfigurationPersistable> GetInstalledModules(string applicationId,
        bool throwIfNotFound = false);
    
    
    /// <summary>
    /// Finds the applications in the solution that have the given module version installed.
    /// </summary>
    List<ApplicationPersistable>GetApplicationsUsingModule(string moduleId, string version);

    /// <summary>
    /// True when a solution is loaded, which determines whether solution-level members can be used.
    /// </summary>
    bool InSolutionContext();

    /// <summary>
    /// True when a current application is set, which determines whether Application has a value.
    /// </summary>
    bool InApplicationContext();

    /// <summary>
    /// Returns the id of the current context, either the application or the solution.
    /// </summary>
    string GetCurrentContextId();

    /// <summary>
    /// Renames an application's files on disk from previousName to newName, reporting progress
    /// through the task tracker.
    /// </summary>
    void RenameUnderlyingFilesForApplication(string applicationId, string previousName, string newName,
        ITaskTracker taskTracker);
}
