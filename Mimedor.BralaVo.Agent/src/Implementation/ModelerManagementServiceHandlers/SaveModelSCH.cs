/*
 * Saves one designer's packages for an application. The handler first rejects a request in which
 * two packages target the same path. It then disables the file watcher and runs a tracked task
 * that rebuilds the designer's package references from the DTOs and handles packages whose path
 * changed. For a changed path, it repoints matching references in every application's packages and
 * deletes the old folder. Last, it saves each package and then the designer. The watcher is
 * re-enabled in the finally block, and true is returned only if the task body reached its last
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.FileWatching;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.BralaVo.Common.Publishing;
using AutoMapper;

namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers
{
    public class SaveModelSCH
    {
        private readonly ISolutionContext _solutionContext;
        private readonly IEventPublishingFileWatcher _fileWatcher;
        private readonly IMapper _mapper;
        private readonly ITaskTracker _taskTracker;

        public SaveModelSCH(ISolutionContext solutionContext, IEventPublishingFileWatcher fileWatcher, IMapper mapper, ITaskTracker taskTracker)
        {
            _solutionContext = solutionContext;
            _fileWatcher = fileWatcher;
            _mapper = mapper;
            _taskTracker = taskTracker;
        }

        public async Task<bool> Handle(string applicationId, string designerId, List<PackageModelDTO> packageDtos, CancellationToken cancellationToken = default)
        {
            // Paths are compared exactly after normalizing to forward slashes, so "a\p" and "a/p"
            // clash; each DTO is checked against every other, which is quadratic in the number of
            // packages.
            if (packageDtos.Any(x => packageDtos.Where(p => p != x).Any(p => p.AbsolutePath.EnsureUsesForwardSlashPathSeparator() == x.AbsolutePath.EnsureUsesForwardSlashPathSeparator())))
            {
                // Different packages with the same AbsolutePath would save over
                // each other, which would lose data, so we won't save if this happens.
                throw new Exception("Cannot save two packages over the same location. This would result in a loss of data.");
            }

            // This stays false if anything in the task body throws before its final step.
            var successful = false;
            
            try
            {
                var model = _solutionContext.GetApplication(applicationId).GetDesigner(designerId);
                var packagesToSave = new List<PackageModelPersistable>();
                // The watcher is disabled before any file is written, so the saves below run while
                // it is off; the finally block turns it back on even after a failure.
                _fileWatcher.Disable();
                _taskTracker.StartTask($"Saving {model.Name} model", () =>
                {
                    // The references are cleared so that afterwards the designer references
                    // exactly the DTO list, in its order.
                    model.PackageReferences = new List<PackageReferenceModel>();

                    foreach (var packageDto in packageDtos)
                    {
                        PackageModelPersistable? packageModel = null;
                        if (!string.IsNullOrWhiteSpace(packageDto.Module))
                        {
                            // The request is awaited synchronously through Result. Every package
                            // is resolved before anything is written, so a missing module package
                            // stops the save with nothing changed on disk.
                            packageModel = DomainPublisher.Instance.Request(new GetPackageModelFromReferenceRequest(packageDto.Module, packageDto.Id)).Result;
                            if (packageModel is null)
                            {
                                throw new Exception($"Could not load package [{packageDto.Name}] for module [{packageDto.Module}].");
                            }
                        }
                        else
                        {
                            // A missing file yields a new empty package built from the DTO's ids
                            // and names; otherwise the existing file is loaded.
                            packageModel = !FileSystem.Exists(packageDto.AbsolutePath)
                                ? PackageModelPersistable.CreateEmpty(
                                    packageDto.SpecializationTypeId,
                                    packageDto.SpecializationType,
                                    applicationId,
                                    designerId,
                                    packageDto.Id,
                                    packageDto.Name)
                                : PackageModelPersistable.Load(packageDto.AbsolutePath);
                            // For internal packages, only ids that are still null are filled in,
                            // so existing ids are kept; external packages keep whatever ids they
                            // were loaded with.
                            if (!packageDto.IsExternal)
                            {
                                packageModel.ApplicationId ??= applicationId;
                                packageModel.DesignerId ??= designerId;
                            }
                            // The DTO's values are mapped onto the persistable in place; module
                            // packages skip this, so their content comes only from the module.
                            _mapper.Map(packageDto, packageModel);
                        }

                        model.AddPackageReference(packageModel, packageDto.IsExternal, packageDto.Module);
                        packagesToSave.Add(packageModel);
                    }

                    foreach(var packageDto in packageDtos)
                    {
                        // Check if the Name (which impacts the on-disk file name) changed for this Package.
                        // In this case we need to move it to the new location.
                        if (packageDto?.PreviousPath is not null)
                        {
                            var normalizedPreviousPath = packageDto.PreviousPath.EnsureUsesForwardSlashPathSeparator();
                            var normalizedAbsolutePath = packageDto.AbsolutePath.EnsureUsesForwardSlashPathSeparator();
                            // The comparison ignores case, so a case-only change such as
                            // "Pkg/Pkg.pkg" to "pkg/pkg.pkg" is not handled as a move.
                            if (!string.Equals(normalizedPreviousPath, normalizedAbsolutePath, StringComparison.OrdinalIgnoreCase))
                            {
                                // Ensure there's no longer any file references to the previous path.
                                if (packageDtos.All(otherPackageDto => otherPackageDto == packageDto || !string.Equals(otherPackageDto.AbsolutePath.EnsureUsesForwardSlashPathSeparator(), normalizedPreviousPath, StringComparison.OrdinalIgnoreCase)))
                                {
                                    // The old location is only processed when no other DTO still
                                    // saves to the previous path and the previous file's directory
                                    // exists.
                                    if (System.IO.Directory.Exists(Path.GetDirectoryName(normalizedPreviousPath)))
                                    {
                                        var applications = _solutionContext.GetApplications();

                                        _taskTracker.StartSubTask($"Package renamed. Updating all package references across the solution", () =>
                                        {
                                            foreach (var application in applications)
                                            {
                                                var updatedPackages = 0;
                                                _taskTracker.StartSubTask($"Searching packages in application: {application.Name}", () =>
                                                {
                                                    var packages = application.GetDesigners().SelectMany(d => d.GetPackages(includeExternal: true));
                                                    foreach (var package in packages)
                                                    {
                                                        // Matching here is case-sensitive, unlike the rename
                                                        // check above, and SingleOrDefault throws
                                                        // InvalidOperationException if one package holds two
                                                        // references to the previous path.
                                                        var reference = package.References.SingleOrDefault(x => !string.IsNullOrWhiteSpace(x.AbsolutePath) && x.AbsolutePath.EnsureUsesForwardSlashPathSeparator().Equals(normalizedPreviousPath));
                                                        if (reference is not null)
                                                        {
                                                            _taskTracker.StartSubTask($"Updating Package: {package.Name}", () =>
                                                            {
                                                                // The reference stores the forward-slash form of the
                                                                // new path, and each updated package is saved
                                                                // immediately.
                                                                reference.AbsolutePath = normalizedAbsolutePath;
                                                                package.Save();
                                                                // The per-application counter is captured by the
                                                                // completion-message lambda, which reports how many
                                                                // packages were updated.
                                                                updatedPackages++;
                                                            });
                                                        }
                                                    }
                                                }, () => updatedPackages > 0 ? $"{updatedPackages} package(s) updated in application: {application.Name}" : $"No packages found in application: {application.Name}");
                                            }
                                        }, applications.Count);

                                        // The whole directory holding the previous file is deleted
                                        // recursively; for example, a previous path of
                                        // "App/Pkgs/Old/Old.pkg" removes "App/Pkgs/Old" and
                                        // everything in it.
                                        System.IO.Directory.Delete(Path.GetDirectoryName(normalizedPreviousPath), true);
                                    }
                                }
                            }
                        }
                    }

                    // Packages are saved only after every old folder has been removed, so a
                    // deletion cannot wipe out files written by this save.
                    foreach (var packageModel in packagesToSave)
                    {
                        packageModel.Save();
                    }

                    // The designer is saved last, with the references rebuilt above.
                    model.Save();
                    successful = true;
                }, null,
                $"Saved {model.Name} model");
            }
            finally
            {
                _fileWatcher.Enable();
            }
            return successful;
        }
    }
}
