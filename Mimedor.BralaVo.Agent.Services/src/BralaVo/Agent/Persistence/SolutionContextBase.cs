/*
 * Implements ISolutionContext over an abstract Solution and Application supplied by subclasses. It
 * derives repository, metadata and solution paths from the solution and resolves application ids
 * to files through the solution's application references. Application lookups turn a missing file
 * or a load failure into placeholder objects instead of exceptions, while an id absent from the
 * references throws. Reference changes save the solution file at once. Renaming an application
 * re-registers its reference and renames its packages, then walks every application in the
 * solution to point package references at the moved packages, reporting progress through the task
 * tracker.
 */
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Services.Api;
using PathHelper = Mimedor.BralaVo.CrossPlatform.IO.PathHelper;
using PathInterop = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Persistence;

public abstract class SolutionContextBase : ISolutionContext
{
    public abstract SolutionPersistable Solution { get; }

    public abstract ApplicationPersistable Application { get; }

    public abstract bool InSolutionContext();

    public abstract bool InApplicationContext();

    public string RepositoryPath => Solution.MetadataAbsolutePath;

    public string MetadataPath => PathInterop.Combine(PathInterop.GetDirectoryName(Solution.AbsolutePath), Solution.MetadataRelativePath);

    public string SolutionPath => Solution.DirectoryPath;

    /// <summary>
    /// The application context wins: when both checks are true the application id is returned, and
    /// when neither holds the result is null.
    /// </summary>
    public string GetCurrentContextId()
    {
        if (InApplicationContext())
        {
            return Application?.Id;
        }

        if (InSolutionContext())
        {
            return Solution?.Id;
        }

        return null;
    }

    /// <summary>
    /// Order matters. The old reference is read before removal so its SolutionFolder carries over
    /// to the re-added reference. Package references are fixed only after RenamePackages, so the
    /// moved packages' new AbsolutePath values are used. The removal and the addition each save the
    /// solution.
    /// </summary>
    public void RenameUnderlyingFilesForApplication(string applicationId, string previousName, string newName, ITaskTracker taskTracker)
    {
        var app = GetApplication(applicationId);
        app.SynchronizeUnderlyingFiles();
        var oldRef = Solution.ApplicationReferences.SingleOrDefault(x => x.Id == applicationId);
        RemoveApplicationReference(applicationId);
        AddApplicationReference(app, oldRef?.SolutionFolder);
        app.RenamePackages(previousName);
        FixPackageReferences(taskTracker, app);
    }

    public List<ModuleConfigurationPersistable> GetInstalledModules(string applicationId, bool throwIfAnyNotFound = false)
    {
        var app = GetApplication(applicationId);
        var result = new List<ModuleConfigurationPersistable>();
        foreach (var installedModule in app.Modules)
        {
            result.Add(GetModuleConfiguration(installedModule, throwIfAnyNotFound));
        }

        return result;
    }

    /// <summary>
    /// Module id and version must both match by exact ordinal string equality, so "1.0" does not
    /// match "1.0.0".
    /// </summary>
    public List<ApplicationPersistable> GetApplicationsUsingModule(string moduleId, string version)
    {
        return GetApplications()
            .Where(application => application.Modules.Any(x => x.ModuleId == moduleId && x.Version == version))
            .ToList();
    }

    /// <summary>
    /// Applications are loaded once, up front, and reused for every moved package. A reference is
    /// rewritten only if its PackageId matches, its AbsolutePath is not blank, and that path
    /// differs from the package's current path after separators are normalized. For example, a
    /// reference to .../Old/p for a package now at .../New/p is set to the new path and its package
    /// is saved, while a reference already at the new path is left untouched. More than one
    /// matching reference in a package makes SingleOrDefault throw.
    /// </summary>
    private void FixPackageReferences(ITaskTracker taskTracker, ApplicationPersistable application)
    {
        var applications = GetApplications();

        foreach (var movedPackage in application.GetDesigners().SelectMany(x => x.GetPackages(true, true)))
        {
            taskTracker.StartSubTask($"Package {movedPackage.Name} moved. Updating all package references across the solution", () =>
            {
                foreach (var application in applications)
                {
                    // Reset for each application; the completion-message callback reads it after
                    // that application's packages have been searched.
                    var updatedPackages = 0;
                    taskTracker.StartSubTask($"Searching packages in application: {application.Name}", () =>
                    {
                        foreach (var package in application.GetDesigners().SelectMany(d => d.GetPackages(true,true)))
                        {
                            var references = package.References;
                            var reference = references.SingleOrDefault(x =>
                                    // Note: If AbsolutePath is empty, then the path is likely too long and can not be expanded then file can not be deserialized.
                                    !string.IsNullOrWhiteSpace(x.AbsolutePath) &&
                                    x.PackageId == movedPackage.Id &&
                                    !PathHelper.EnsureUsesForwardSlashPathSeparator(x.AbsolutePath).Equals(PathHelper.EnsureUsesForwardSlashPathSeparator(movedPackage.AbsolutePath))
                                );

                            if (reference != null)
                            {
                                taskTracker.StartSubTask($"Updating Package: {package.Name}", () =>
                                {
                                    reference.AbsolutePath = movedPackage.AbsolutePath;
                                    package.Save();
                                    updatedPackages++;
                                });
                            }
                        }
                    }, () =>
                    {
                        return updatedPackages > 0 ? $"{updatedPackages} package(s) updated in application: {application.Name}" : $"No packages found in application: {application.Name}";
                    });
                }
            }, applications.Count);
        }
    }

    public string ModulesRepositoryPath => Solution.ModulesCacheAbsolutePath;

    public string AbsoluteFilePath => Solution.AbsolutePath;

    public List<ApplicationPersistable> GetApplications()
    {
        var list = new List<ApplicationPersistable>();
        foreach (var applicationRef in Solution.ApplicationReferences)
        {
            list.Add(GetApplication(applicationRef.Id));
        }

        return list;
    }

    public bool HasApplication(string applicationId)
    {
        return Solution.ApplicationReferences.Any(x => x.Id == applicationId);
    }

    /// <summary>
    /// An unknown id throws from GetApplicationPath. A referenced id whose file is absent yields a
    /// not-found placeholder, and any exception from Solution.GetApplication yields a placeholder
    /// carrying that exception, so GetApplications returns one entry per reference.
    /// </summary>
    public ApplicationPersistable GetApplication(string applicationId)
    {
        var path = GetApplicationPath(applicationId);
        if (!FileSystem.Exists(path))
        {
            return ApplicationPersistable.CreateForNotFound(applicationId);
        }

        try
        {
            return Solution.GetApplication(applicationId);
        }
        catch (System.Exception e)
        {
            return ApplicationPersistable.CreateForLoadException(applicationId, e);
        }
    }

    /// <summary>
    /// Paths resolve against the directory of the solution file: a solution file in /work with
    /// RelativePath apps/A/a.xml gives /work/apps/A/a.xml.
    /// </summary>
    public string GetApplicationPath(string applicationId)
    {
        var applicationReference = Solution.ApplicationReferences.SingleOrDefault(x => x.Id == applicationId);
        if (applicationReference == null)
        {
            throw new System.Exception($"Application with id [{applicationId ?? "null"}] could not be found");
        }

        return PathInterop.Combine(PathInterop.GetDirectoryName(Solution.AbsolutePath), applicationReference.RelativePath);
    }

    public string GetApplicationDirectory(string applicationId)
    {
        return PathInterop.GetDirectoryName(GetApplicationPath(applicationId));
    }

    public void AddApplicationReference(ApplicationPersistable application, string solutionFolder)
    {
        Solution.AddApplicationReference(application, solutionFolder);
        Solution.Save();
    }

    public void RemoveApplicationReference(string applicationId)
    {
        Solution.RemoveApplicationReference(applicationId);
        Solution.Save();
    }

    public string GetRelativePath(string path)
    {
        return Solution.GetPathRelativeToDirectory(path);
    }

    public ModuleConfigurationPersistable GetModuleConfiguration(InstalledModule installedModule, bool throwIfNotFound = false)
    {
        return Solution.GetModuleConfiguration(installedModule, throwIfNotFound);
    }
}
