using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.Packaging.Events;

namespace Mimedor.BralaVo.Packaging.Services.Modules;

public class ModuleHelper
{
    private static readonly SemaphoreSlim SemaphoreSlim = new(1);
    private static bool _trackBulkModuleOperationAlreadyInProgress;

    public static ModuleConfigurationPersistable GetModuleConfiguration(byte[] data, string context)
    {
        using var ms = new MemoryStream(data);
        return GetModuleConfiguration(ms, context);
    }

    public static ModuleConfigurationPersistable GetModuleConfiguration(Stream stream, string context)
    {
        // Any failure, whether in reading the archive or in deserializing, yields null rather than
        // an exception, so callers must check for null.
        try
        {
            return XmlSerializationHelper.LoadFromString<ModuleConfigurationPersistable>(GetRawModuleConfiguration(stream), context);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Used to signal the <see cref="Packager"/> when a bulk of inter-related changes are
    /// being applied in rapid succession (such as during a Solution "Pull" or a "Template Upgrade")
    /// in order to avoid massive version bumping. Version bumping is now done at the end of such
    /// a period whereby the version is bumped once for all modules per level of semantic versioning.
    /// </summary>
    public static void TrackBulkModuleOperation(Action action)
    {
        // Wraps the action so that all overloads share the same tracking logic; the 0 result is
        // discarded.
        TrackBulkModuleOperation(
            func: () =>
            {
                action();
                return 0;
            });
    }

    /// <summary>
    /// Used to signal the <see cref="Packager"/> when a bulk of inter-related changes are
    /// being applied in rapid succession (such as during a Solution "Pull" or a "Template Upgrade")
    /// in order to avoid massive version bumping. Version bumping is now done at the end of such
    /// a period whereby the version is bumped once for all modules per level of semantic versioning.
    /// </summary>
    public static async Task TrackBulkModuleOperation(Func<Task> action)
    {
        // Awaits the action inside the wrapper so the bulk period stays open until the
        // asynchronous work completes.
        await TrackBulkModuleOperation(
            func: async () =>
            {
                await action();
                return 0;
            });
    }

    /// <summary>
    /// Used to signal the <see cref="Packager"/> when a bulk of inter-related changes are
    /// being applied in rapid succession (such as during a Solution "Pull" or a "Template Upgrade")
    /// in order to avoid massive version bumping. Version bumping is now done at the end of such
    /// a period whereby the version is bumped once for all modules per level of semantic versioning.
    /// </summary>
    public static async Task<TResult> TrackBulkModuleOperation<TResult>(Func<Task<TResult>> func)
    {
        // The semaphore only guards the check-and-set of the flag, never the body, so a nested or
        // concurrent call sees the flag set and runs inside the outer period without publishing
        // its own events.
        var wasAlreadyInProgress = false;
        await SemaphoreSlim.WaitAsync();
        try
        {
            if (_trackBulkModuleOperationAlreadyInProgress)
            {
                wasAlreadyInProgress = true;
            }
            else
            {
                _trackBulkModuleOperationAlreadyInProgress = true;
            }
        }
        finally
        {
            SemaphoreSlim.Release();
        }

        if (wasAlreadyInProgress)
        {
            // Nested or overlapping calls publish no start or finish event, so the outermost call
            // alone brackets the whole bulk period and versions are bumped once.
            return await func();
        }

        // The same id is passed to the started and finished events so the pair can be matched.
        var correlationId = Guid.NewGuid().ToString();
        DomainPublisher.Instance?.Publish(new BulkModuleOperationStartedEvent(correlationId));

        try
        {
            return await func();
        }
        finally
        {
            // Finished is published before the flag is cleared and even when func throws, so every
            // started event gets a matching finished event.
            DomainPublisher.Instance?.Publish(new BulkModuleOperationFinishedEvent(correlationId));
            // Clearing the flag under the semaphore keeps it consistent with the check-and-set
            // above; a call arriving after this starts a new bulk period.
            await SemaphoreSlim.WaitAsync();
            try
            {
                _trackBulkModuleOperationAlreadyInProgress = false;
            }
            finally
            {
                SemaphoreSlim.Release();
            }
        }
    }

    /// <summary>
    /// Used to signal the <see cref="Packager"/> when a bulk of inter-related changes are
    /// being applied in rapid succession (such as during a Solution "Pull" or a "Template Upgrade")
    /// in order to avoid massive version bumping. Version bumping is now done at the end of such
    /// a period whereby the version is bumped once for all modules per level of semantic versioning.
    /// </summary>
    public static TResult TrackBulkModuleOperation<TResult>(Func<TResult> func)
    {
        var wasAlreadyInProgress = false;
        // Synchronous counterpart of the async overload; both share the same semaphore and flag,
        // so sync and async calls nest with each other.
        SemaphoreSlim.Wait();
        try
        {
            if (_trackBulkModuleOperationAlreadyInProgress)
            {
                wasAlreadyInProgress = true;
            }
            else
            {
                _trackBulkModuleOperationAlreadyInProgress = true;
            }
        }
        finally
        {
            SemaphoreSlim.Release();
        }

        if (wasAlreadyInProgress)
        {
            return func();
        }

        var correlationId = Guid.NewGuid().ToString();
        DomainPublisher.Instance?.Publish(new BulkModuleOperationStartedEvent(correlationId));

        try
        {
            return func();
        }
        finally
        {
            DomainPublisher.Instance?.Publish(new BulkModuleOperationFinishedEvent(correlationId));
            SemaphoreSlim.Wait();
            try
            {
                _trackBulkModuleOperationAlreadyInProgress = false;
            }
            finally
            {
                SemaphoreSlim.Release();
            }
        }
    }

    public static string GetRawModuleConfiguration(byte[] data)
    {
        using var ms = new MemoryStream(data);
        return GetRawModuleConfiguration(ms);
    }

    public static string GetRawModuleConfiguration(Stream stream)
    {
        try
        {
            // leaveOpen is true so disposing the archive does not close the caller's stream.
            using var zipArchive = new ZipArchive(stream, ZipArchiveMode.Read, true);
            // Matches on the entry name at any folder depth; exactly one .imodspec must exist.
            var entries = zipArchive.Entries.Where(x => x.Name.EndsWith(".imodspec")).ToArray();
            if (!entries.Any())
            {
                // Both this throw and the one below are caught further down, so a missing or
                // duplicated spec also returns null.
                throw new Exception("Could not find any metadata file. No file of type .imodspec exists.");
            }

            if (entries.Length > 1)
            {
                throw new Exception("More than one metadata file found. More than one file of type .imodspec exists.");
            }

            using var readStream = entries.Single().Open();

            return new StreamReader(readStream).ReadToEnd();
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static IReadOnlyCollection<ApplicationDesignerPersistable> GetDesignerConfigurations(MemoryStream stream,
        string[] relativePaths, string context)
    {
        // Unlike the methods above, errors here propagate: a missing entry or bad XML throws to
        // the caller.
        using var archive = new ZipArchive(stream, ZipArchiveMode.Read, true);

        return relativePaths.Select(path =>
        {
            // Paths are compared with FullName exactly, so they must match the archive's entry
            // paths including case and separators; a duplicated entry throws from SingleOrDefault.
            var designerContent =
                new StreamReader((archive.Entries.SingleOrDefault(x => x.FullName == path)
                                  ?? throw new Exception($"Could not find entry: \"{path}\""))
                    .Open()).ReadToEnd();
            // The path is appended to the context so that deserialization errors name the designer
            // file involved.
            return XmlSerializationHelper.LoadFromString<ApplicationDesignerPersistable>(designerContent, $"{context} ({path})");
        }).ToArray();
    }
}
