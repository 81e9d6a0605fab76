/*
 * Upgrades a solution and each of its applications to version 3.0.0 in place on disk. It moves the
 * module cache under .mimedor, then rewrites each application's designers, packages and metadata
 * locations and saves them under new file names and ids. After that it updates certain installed
 * modules and converts any old Visual Studio designer configuration into elements of a Visual
 * Studio Solution package. Progress and failure are reported through DomainPublisher events, each
 * awaited before work goes on. The per-application steps depend on order: the old configuration is
 * read before the application file is rewritten, and the module list is read once before any
 * module update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Events;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Migrations
{
    /// <summary>
    /// Migration step whose Run rewrites a SolutionPersistable for version 3.0.0, using the two
    /// injected managers to read and update each application's installed modules.
    /// </summary>
    public class MigrationTo__3__0__0 : IMigration
    {
        /// <summary>
        /// Used after the designers are rewritten to update modules, and to add the Visual Studio
        /// projects module when an old designer configuration needs it.
        /// </summary>
        private readonly IModuleInstallationManager _moduleInstallationManager;
        /// <summary>
        /// Gives the list of installed modules per application, which picks designer ids, package
        /// types and which module updates run.
        /// </summary>
        private readonly IModulePersistenceManager _modulePersistenceManager;

        /// <summary>
        /// Version this migration brings a solution to.
        /// </summary>
        public SemanticVersion ToVersion { get; } = SemanticVersion.Parse("3.0.0");

        private MigrationTo__3__0__0()
        {
        }

        public MigrationTo__3__0__0(
            IModuleInstallationManager moduleInstallationManager,
            IModulePersistenceManager modulePersistenceManager)
        {
            _moduleInstallationManager = moduleInstallationManager;
            _modulePersistenceManager = modulePersistenceManager;
        }

        public SemanticVersion MaxSupportedClientVersion { get; }

        public void Run(SolutionPersistable solution)
        {
            // The module cache is moved only when the old folder exists and the new one does not,
            // so an existing .mimedor/modules folder is never overwritten.
            var original = Path.Combine(solution.Directory, "Mimedor.Modules");
            var target = Path.Combine(solution.Directory, ".mimedor", "modules");
            if (System.IO.Directory.Exists(original) &&
                !System.IO.Directory.Exists(target))
            {
                // Directory.Move needs the parent of the target to exist; CreateDirectory does
                // nothing if .mimedor is already there.
                System.IO.Directory.CreateDirectory(Path.Combine(solution.Directory, ".mimedor"));
                System.IO.Directory.Move(original, target);
            }
            
            // Each application is handled in full (files, designers, modules, old configuration)
            // before the next one starts.
            foreach (var application in solution.GetApplications())
            {
                // Keeps the solution's reference name in step with the application; Single throws
                // if the solution has no reference with this id, or more than one.
                solution.ApplicationReferences.Single(x => x.Id == application.Id).Name = application.Name;
                // The old configuration is read before SaveAllChanges below rewrites the
                // application file; if loading gives null, oldDesigner is null and the conversion
                // near the end is skipped.
                var oldDesigner = XmlSerializationHelper.LoadFromFile<ApplicationMigrationToV2_2_0Persistable>(application.AbsolutePath)?.Configuration;
                // Plain string prefix, so "App/App.config" becomes "../App/App.config", one
                // directory higher than before.
                application.RelativeLocation = "../" + application.RelativeLocation;
                application.SaveAllChanges();

                // Wait blocks until the event is published, so the message goes out before this
                // application's work begins.
                DomainPublisher.Instance.Publish(MigrationProgressEvent.Create($"Migrating application {application.Name}")).Wait();
                
                // Read once, before any module update in this loop, so the checks and calls below
                // all use the list as it stood before the migration.
                var modules = _modulePersistenceManager.GetInstalledModules(application);

                foreach (ApplicationMetadataLocation metadataLocationModel in application.MetadataLocations)
                {
                    // Each metadata location names a designer file relative to the application
                    // directory.
                    var designer = ApplicationDesignerPersistable.Load(Path.Combine(application.DirectoryPath, metadataLocationModel.RelativeLocation));

                    foreach (PackageModelPersistable package in designer.GetPackages())
                    {
                        foreach (PackageReferenceModel reference in package.References)
                        {
                            // A reference whose path sits under the old module folder is turned
                            // into a module reference by name, since that folder has just been
                            // moved to .mimedor/modules.
                            if (!string.IsNullOrWhiteSpace(reference.AbsolutePath) && reference.AbsolutePath.Contains(original))
                            {
                                reference.Module = reference.Name;
                                reference.AbsolutePath = null;
                            }
                        }

                        // Matches every "Designer Extension" class and each "Designer" class whose
                        // type id is empty or already the settings id, and sets all of them to
                        // "Designer Settings" with that id.
                        foreach (var @class in package.Classes
                                     .Where(x => 
                                         x.SpecializationType == "Designer Extension" ||
                                         (x.SpecializationType == "Designer" && 
                                          (string.IsNullOrWhiteSpace(x.SpecializationTypeId) || x.SpecializationTypeId == "7a6411a8-ffef-4209-91c6-8d12755a806a")))
                                     .ToList())
                        {
                            @class.SpecializationType = "Designer Settings";
                            @class.SpecializationTypeId = "7a6411a8-ffef-4209-91c6-8d12755a806a";
                        }

                        // Only packages with no type id get one. The type comes from the metadata
                        // location's name, and the Services type also depends on whether the
                        // Modeler.Services module is installed.
                        if (package.SpecializationTypeId == null)
                        {
                            if (metadataLocationModel.Name == "Visual Studio")
                            {
                                package.SpecializationType = "Visual Studio Solution";
                                package.SpecializationTypeId = "07e7b690-a59d-4b72-8440-4308a121d32c";
                            }
                            else if (metadataLocationModel.Name == "Module Builder")
                            {
                                package.SpecializationType = "Mimedor Module";
                                package.SpecializationTypeId = "d2e543c7-174a-45b4-aebe-a13f9ee90214";
                            }
                            else if (metadataLocationModel.Name == "Domain")
                            {
                                package.SpecializationType = "Domain Package";
                                package.SpecializationTypeId = "1a824508-4623-45d9-accc-f572091ade5a";
                            }
                            else if (metadataLocationModel.Name == "Services")
                            {
                                package.SpecializationType = "Services Package";
                                package.SpecializationTypeId = modules.Any(x => x.Id == "DorsaVio.Modules.Modeler.Services") ? "4a804548-6fb5-4fab-aefd-32f7753e02b8" : "df45eaf6-9202-4c25-8dd5-677e9ba1e906";
                            }
                            else if (metadataLocationModel.Name == "Angular")
                            {
                                package.SpecializationType = "Angular App";
                                package.SpecializationTypeId = "fc44141e-8079-4f63-894b-f1a26736c991";
                            }
                            else
                            {
                                // The failure is reported but the migration goes on, and the
                                // package keeps a null type id.
                                DomainPublisher.Instance.Publish(MigrationFailureEvent.Create($"Could not determine package type for [{package.Name}]")).Wait();
                            }
                        }

                        // A mapping whose metadata id is "Domain" gets the same id that the Domain
                        // location takes in the switch below, so it still points at that designer
                        // once ids change.
                        foreach (var element in package.Classes)
                        {
                            if (element.IsMapped)
                            {
                                if (element.Mapping?.MetadataId == "Domain")
                                {
                                    element.Mapping.MetadataId = "6ab29b31-27af-4f56-a67c-986d82097d63";
                                }
                            }
                        }
                        
                        package.Save();
                    }
                    
                    // Both extensions are stripped from the current file name, so "Domain.a.b" in
                    // the same directory becomes "Domain.designer.config".
                    var designerPath = Path.Combine(designer.DirectoryPath, Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(designer.AbsolutePath)) + ".designer.config");
                    // Only these four names get a new id; "Angular" and any other location keep
                    // the id they had.
                    switch (metadataLocationModel.Name)
                    {
                        case "Visual Studio":
                            metadataLocationModel.Id = "0701433c-36c0-4569-b1f4-9204986b587d";
                            break;
                        case "Module Builder":
                            metadataLocationModel.Id = "a1c3dd87-352e-4353-853b-c79853debecb";
                            break;
                        case "Domain":
                            metadataLocationModel.Id = "6ab29b31-27af-4f56-a67c-986d82097d63";
                            break;
                        case "Services":
                            metadataLocationModel.Id = modules.Any(x => x.Id == "DorsaVio.Modules.Modeler.Services") ? "8159c1a5-0e60-4742-80ce-dd44bad51810" : "81104ae6-2bc5-4bae-b05a-f987b0372d81";
                            break;
                    }
                    // The location now points at the new file, so the application saved below
                    // finds the designer under its new name.
                    metadataLocationModel.RelativeLocation = Path.GetRelativePath(application.DirectoryPath, designerPath);
                    // The designer takes the location's id and name, so the file on disk matches
                    // the reference kept by the application.
                    designer.Id = metadataLocationModel.Id;
                    designer.Name = metadataLocationModel.Name;
                    var oldPath = designer.AbsolutePath;
                    designer.AbsolutePath = designerPath; 
                    // Loaded on its own, the designer has no application to announce settings
                    // changes for, so it is saved without the changed event.
                    designer.Save(false);
                    // Paths are compared with forward slashes and ignoring case, so a designer
                    // already saved under its new name is not deleted right after being written.
                    if (!string.Equals(
                            Mimedor.BralaVo.CrossPlatform.IO.PathHelper.EnsureUsesForwardSlashPathSeparator(oldPath),
                            Mimedor.BralaVo.CrossPlatform.IO.PathHelper.EnsureUsesForwardSlashPathSeparator(designerPath),
                            StringComparison.CurrentCultureIgnoreCase))
                    {
                       System.IO.File.Delete(oldPath);
                    }
                }
                
                // Saves the metadata locations changed above: new ids and new relative paths.
                application.SaveAllChanges();

                // Each of the three updates below runs only if that module was installed when the
                // list was read.
                if (modules.Any(x => x.Id == "Mimedor.VisualStudio.Projects"))
                {
                    _moduleInstallationManager.UpdateModuleAndDependencies(application.Id, "Mimedor.VisualStudio.Projects",
                        "3.0.0",
                        new ModuleInstallationSettings(true, true, true, false, true), true, modules);
                }

                if (modules.Any(x => x.Id == "Mimedor.ModuleBuilder"))
                {
                    _moduleInstallationManager.UpdateModuleAndDependencies(application.Id, "Mimedor.ModuleBuilder",
                        "3.0.0", new ModuleInstallationSettings(true, true, true, false, true), true, modules);
                }
                
                if (modules.Any(x => x.Id == "Mimedor.ModuleBuilder.CSharp"))
                {
                    _moduleInstallationManager.UpdateModuleAndDependencies(application.Id, "Mimedor.ModuleBuilder.CSharp",
                        "3.0.0", new ModuleInstallationSettings(true, true, true, false, true), true, modules);
                }
                
                // Turns the old configuration's folders, projects and roles into elements of a
                // Visual Studio Solution package.
                if (oldDesigner != null)
                {
                    var appPersistable = solution.GetApplication(application.Id);
                    
                    // The module is installed when it was not installed before, or when the
                    // application has no designer with that id. This uses the list read before the
                    // update above.
                    if (modules.All(x => x.Id != "Mimedor.VisualStudio.Projects") || !appPersistable
                            .HasDesigner("0701433c-36c0-4569-b1f4-9204986b587d"))
                    {
                        _moduleInstallationManager.UpdateModuleAndDependencies(application.Id, "Mimedor.VisualStudio.Projects",
                            "3.0.0",
                            new ModuleInstallationSettings(true, true, true, false, true), true, modules);
                    }

                    // Uses the same id that a "Visual Studio" location gets in the switch, so a
                    // designer migrated in this run is found here.
                    var designer = appPersistable.GetDesigner("0701433c-36c0-4569-b1f4-9204986b587d");
                    
                    var package = designer.GetPackages().FirstOrDefault();

                    // With no package in the designer, an empty Visual Studio Solution package is
                    // created, added to the designer and saved before elements are added to it.
                    if (package == null)
                    {
                        package = PackageModelPersistable.CreateEmpty("07e7b690-a59d-4b72-8440-4308a121d32c", "Visual Studio Solution",
                            application.Id, designer.Id, Guid.NewGuid().ToString().ToLower(), application.Name);
                        designer.AddPackageReference(package);
                        designer.Save();
                    }
                    
                    // A folder is added only if the package has no Solution Folder of that name.
                    // It keeps its old id so projects' ParentFolderId values still resolve, and it
                    // sits directly under the package.
                    foreach (var folder in oldDesigner.Folders)
                    {
                        if (!package.Classes.Any(x =>
                                x.SpecializationType == "Solution Folder" && x.Name == folder.Name))
                        {
                            var el = ElementPersistable.Create("Solution Folder", null, folder.Name, package.Id);
                            el.Id = folder.Id;
                            package.Classes.Add(el);
                        }
                    }

                    foreach (var project in oldDesigner.Projects)
                    {
                        // Single throws unless exactly one project type in the old configuration
                        // has this id.
                        var projectType = oldDesigner.ProjectTypes.Single(x => x.Id == project.ProjectType.Id);

                        // A project is skipped if a class of the same type and name exists; its
                        // roles are then skipped too.
                        if (!package.Classes.Any(x => x.SpecializationType == projectType.Name && x.Name == project.Name))
                        {
                            // If no class has the parent folder's id, for example because a
                            // same-named folder already existed with another id, the project goes
                            // under the package. SingleOrDefault throws if two classes share that
                            // id.
                            var parentFolder = package.Classes.SingleOrDefault(x => x.Id == project.ParentFolderId);
                            var newProject = ElementPersistable.Create(projectType.Name, project.ProjectType.Id, project.Name, parentFolder?.Id ?? package.Id);
                            // A null stereotype list adds nothing.
                            newProject.Stereotypes.AddRange(project.Stereotypes ?? new List<StereotypePersistable>());
                            package.Classes.Add(newProject);

                            // A role is added under the new project unless a Role with the same
                            // name exists anywhere in the package, so each role name appears at
                            // most once per package.
                            foreach (var role in oldDesigner.Roles.Where(x => x.ProjectId == project.Id))
                            {
                                if(!package.Classes.Any(x => x.SpecializationType == "Role" && x.Name == role.Name))
                                {
                                    package.Classes.Add(ElementPersistable.Create("Role", "025e933b-b602-4b6d-95ab-0ec36ae940da", role.Name, newProject.Id));
                                }
                            }
                        }
                    }
                    
                    package.Save();
                }

                // Sent only after this application's designers, modules and old configuration have
                // all been handled.
                DomainPublisher.Instance.Publish(MigrationProgressEvent.Create($"Completed migrating application {application.Name}"))
                    .Wait();
            }

            // A solution that already names a module cache path keeps it; otherwise it gets the
            // folder the cache was moved to above.
            if (string.IsNullOrWhiteSpace(solution.ModuleCacheRelativePath))
            {
                solution.ModuleCacheRelativePath = Path.Combine(".mimedor", "modules");
            }
        }
    }
}
