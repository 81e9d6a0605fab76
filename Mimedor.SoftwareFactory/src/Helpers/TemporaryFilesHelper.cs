using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence;

namespace Mimedor.SoftwareFactory.Helpers;

public static class TemporaryFilesHelper
{
    private static readonly string BasePath = Path.GetFullPath(Path.Combine(Path.GetTempPath(), "MimedorArchitect"));
    /// <summary>
    /// Every context keeps its files under BasePath/contextId, which is the unit the cleanup
    /// deletes.
    /// </summary>
    public static string GetForStagedFiles(string contextId) => Path.Combine(BasePath, contextId, "Staged");
    public static string GetForDeviations(string contextId) => Path.Combine(BasePath, contextId, "Deviations");

    /// <summary>
    /// Records when a context was last used; the cleanup keeps folders whose record is under 14
    /// days old.
    /// </summary>
    public static void Touch(string contextId)
    {
        var filePath = GetLastUsedPath(contextId);
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
        FileSystem.WriteAllText(filePath, DateTime.Now.ToString("O"));
    }

    /// <summary>
    /// Ensures that the provided <paramref name="contextId"/> is cleaned up on a background thread so as to avoid
    /// slowing down the current generation. Also ensures that checks happen for old temporary files to ensure that
    /// they get cleaned up.
    /// </summary>
    public static void CleanupInBackgroundThread(string? contextId = null)
    {
        // Fire-and-forget: failures are swallowed and the caller never waits on the task.
        Task.Run(() =>
        {
            if (contextId != null)
            {
                try
                {
                    // Delete failures such as locked files or a missing folder are ignored; the
                    // age-based pass can still remove the folder later.
                    Directory.Delete(Path.Combine(BasePath, contextId), true);
                }
                catch
                {
                }
            }

            // The lock guards only the flag, so the temp-wide scan runs at most once per process
            // even across concurrent calls.
            using (Lock.EnterScope())
            {
                // clear outdated temp directories only once per Software Factory session
                if (_tempWideCleanupPerformed)
                {
                    return;
                }

                _tempWideCleanupPerformed = true;
            }

            // This throws when BasePath does not exist yet, and the unobserved task then ends
            // quietly.
            foreach (var basePathChild in new DirectoryInfo(BasePath).GetDirectories())
            {
                var lastUsed = new FileInfo(GetLastUsedPath(basePathChild.Name));
                // Folders without a LastUsed.txt fall back to the directory's own write time.
                var lastUsedTime = lastUsed.Exists ? lastUsed.LastWriteTimeUtc : basePathChild.LastWriteTimeUtc;
                if (DateTime.UtcNow - lastUsedTime < TimeSpan.FromDays(14))
                {
                    continue;
                }

                try
                {
                    Directory.Delete(basePathChild.FullName, true);
                }
                catch
                {
                }
            }

            foreach (var systemTempChild in new DirectoryInfo(Path.GetTempPath()).GetDirectories())
            {
                // Only GUID-named folders in the system temp path that hold an "mimedor" or
                // "mimedor.deviations" subfolder are deleted.
                if (!Guid.TryParse(systemTempChild.Name, out _))
                {
                    continue;
                }

                if (!Directory.Exists(Path.Combine(systemTempChild.FullName, "mimedor")) &&
                    !Directory.Exists(Path.Combine(systemTempChild.FullName, "mimedor.deviations")))
                {
                    continue;
                }

                try
                {
                    Directory.Delete(systemTempChild.FullName, true);
                }
                catch
                {
                }
            }
        });
    }

    private static string GetLastUsedPath(string contextId) => Path.Combine(BasePath, contextId, "LastUsed.txt");

    private static readonly Lock Lock = new();
    private static bool _tempWideCleanupPerformed;
}
