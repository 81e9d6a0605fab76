/*
 * Copies an application to a new location and, on request, the files listed in its tracked-file
 * log. The source application is loaded before the tracked task starts, so its name can go into
 * the task title. All other work runs in the delegate given to the task tracker. The delegate
 * saves a copy with the new path, name and output location, registers it with analytics, and can
 * add git-ignore entries. It then copies each tracked file from the old output location to the new
 * one, logging and skipping files that are missing at the source or already present at the
 * destination.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Agent.Utils;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Agent.Implementation.ApplicationServiceHandlers;

public class CopyApplicationSCH
{
    private readonly ITaskTracker _taskTracker;
    private readonly IAnalyticsService _analyticsService;

    public CopyApplicationSCH(ITaskTracker taskTracker, IAnalyticsService analyticsService)
    {
        _taskTracker = taskTracker;
        _analyticsService = analyticsService;
    }

    public async Task Handle(ApplicationCopyDTO dto, CancellationToken cancellationToken = default)
    {
        var applicationToCopy = ApplicationPersistable.Load(dto.ApplicationPath);
        _taskTracker.StartTask($"Copying application: {applicationToCopy.Name}", () =>
        {
            Log.Info("Copying application to: " + dto.NewPath);
            // SaveCopy returns the new application, and its out value is discarded; every later
            // step reads the new Id, name, directory or output location from it.
            var newApplication = applicationToCopy.SaveCopy(dto.NewPath, dto.NewName, dto.NewRelativeOutputLocation, out _);
            // The new Id must parse as a GUID, or Guid.Parse throws before the git-ignore and
            // tracked-file steps run.
            _analyticsService.CreateApplicationAsync(ApplicationCreateDto.Create(Guid.Parse(newApplication.Id), newApplication.Name), CancellationToken.None);
            if (dto.SetGitIgnoreEntries)
            {
                GitIgnoreHelper.AddForApplication(newApplication.DirectoryPath);
            }
            Log.Info("Application files copied successfully.");

            // Without CopyTrackedFiles the new output location stays as SaveCopy left it.
            if (!dto.CopyTrackedFiles)
            {
                return;
            }

            // With no tracked-file log, the copy ends after the application files.
            var trackedFile = OutputLogPersistable.TryLoad(applicationToCopy.AbsolutePath, false);
            if (trackedFile == null)
            {
                Log.Info("No files have been tracked for this application.");
                return;
            }

            Log.Info("Copying tracked files started.");
            foreach (var file in trackedFile.Files)
            {
                // Each logged relative path is resolved against both output locations, so
                // "a/b.txt" under the old output goes to "a/b.txt" under the new one.
                var sourceFile = Path.Combine(applicationToCopy.GetOutputLocation(), file.RelativePath);
                if (!FileSystem.Exists(sourceFile))
                {
                    Log.Warning("File does not exist: " + sourceFile);
                    continue;
                }

                var destinationFile = Path.Combine(newApplication.GetOutputLocation(), file.RelativePath);
                // Existing destination files are left unchanged, and File.Copy is called without
                // overwrite.
                if (FileSystem.Exists(destinationFile))
                {
                    Log.Warning("File already exists: " + destinationFile);
                    continue;
                }

                // CreateDirectory makes every missing parent folder and does nothing for folders
                // that exist, so nested relative paths copy in one step.
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(destinationFile));
                Log.Info($"Copying: {sourceFile} -> {destinationFile}");
                System.IO.File.Copy(sourceFile, destinationFile);
            }
            Log.Info("Copying tracked files completed.");
        });
    }
}
