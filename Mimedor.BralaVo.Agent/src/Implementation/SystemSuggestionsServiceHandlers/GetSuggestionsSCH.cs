/*
 * Builds a list of system configuration suggestions for the current operating system, each marked
 * as applied or not. On Windows it checks the long-paths registry value and git's system-level
 * core.longpaths setting. On Linux it reads the inotify instance and watch limits. The checks run
 * one after another, and on any other operating system the list comes back empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SystemSuggestionsService;
using Mimedor.BralaVo.Agent.Services.Api;
using Microsoft.Win32;

namespace Mimedor.BralaVo.Agent.Implementation.SystemSuggestionsServiceHandlers
{
    public class GetSuggestionsSCH
    {
        public GetSuggestionsSCH()
        {
        }

        /// <summary>
        /// The platform tests are separate ifs, and each adds its entries in a fixed order. Windows
        /// yields one or two entries and Linux yields one.
        /// </summary>
        public async Task<List<SystemSuggestionDto>> Handle(CancellationToken cancellationToken = default)
        {
            var results = new List<SystemSuggestionDto>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                results.Add(new SystemSuggestionDto
                {
                    Applied = WindowsLongPathsApplied(),
                    Name = "Windows Long Paths",
                    Description = "Set the appropriate [registry setting to enable long paths](https://learn.microsoft.com/windows/win32/fileio/maximum-file-path-limitation?tabs=registry#registry-setting-to-enable-long-paths).",
                    Type = SystemSuggestionType.WindowsLongPaths
                });

                // A null result means the git probe threw, for instance because git could not be
                // started. In that case the Git entry is left out instead of being reported as not
                // applied.
                var gitResult = await GitLongPathsApplied();
                if (gitResult.HasValue)
                {
                    results.Add(new SystemSuggestionDto
                    {
                        Applied = gitResult.Value,
                        Name = "Git Long Paths",
                        Description = "Runs `git config core.longpaths true` to [enable long paths](https://gitforwindows.org/git-cannot-create-a-file-or-directory-with-a-long-path.html).",
                        Type = SystemSuggestionType.GitLongPaths
                    });
                }
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Applied is true only when both limits read at least 16384, the same value that
                // the manual command writes into sysctl.conf.
                results.Add(new SystemSuggestionDto
                {
                    Applied = await InotifyLimitIncreaseApplied(),
                    Name = "Low inotify instance limit",
                    Description = "Prevents [\"limit on the number of inotify instances has been reached\"](https://docs.example/articles/introducing/installation-guide.html#im-getting-an-the-configured-user-limit-128-on-the-number-of-inotify-instances-has-been-reached-error) exceptions from occurring.",
                    ManualCommand =
@"echo fs.inotify.max_user_instances=16384 | sudo tee -a /etc/sysctl.conf
echo fs.inotify.max_user_watches=16384 | sudo tee -a /etc/sysctl.conf
sudo sysctl -p",
                    Type = SystemSuggestionType.LinuxLowInotifyInstanceLimit
                });
            }

            return results;
        }

        /// <summary>
        /// The attribute marks the method as Windows-only for platform analyzers. Its only caller
        /// is inside the Windows branch.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private static bool WindowsLongPathsApplied()
        {
            // A missing value returns the default 0, and a missing key returns null. Either way
            // the comparison below is false, so only a value of exactly 1 counts as applied.
            var longPathsEnabled = (int?)Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\FileSystem",
                "LongPathsEnabled",
                0);

            return longPathsEnabled == 1;
        }

        /// <summary>
        /// Returns git's system-level core.longpaths as true or false, or null when starting or
        /// reading the process throws.
        /// </summary>
        private static async Task<bool?> GitLongPathsApplied()
        {
            try
            {
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = $"git",
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = "config --system --get core.longpaths",
                };

                var process = new Process { StartInfo = processStartInfo, };
                // When git cannot be found, Start throws and the catch below turns that into null.
                process.Start();
                // The process is waited on, then stdout is read in full. An unset key prints
                // nothing, which gives false, and the exit code is not consulted.
                await process.WaitForExitAsync();
                var output = await process.StandardOutput.ReadToEndAsync();

                // The comparison is trimmed and case-insensitive, so "true\n" or "TRUE" both count
                // as applied.
                return output.Trim().Equals("true", System.StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Every exception maps to null, which Handle treats as a reason to leave the
                // suggestion out.
                return null;
            }
        }

        /// <summary>
        /// Reads each limit by running cat on its /proc path and stops at the first failure. For
        /// example, max_user_instances reading 128 returns false without reading max_user_watches.
        /// </summary>
        private static async Task<bool> InotifyLimitIncreaseApplied()
        {
            string[] paths = [
                "/proc/sys/fs/inotify/max_user_instances",
                "/proc/sys/fs/inotify/max_user_watches"
            ];

            foreach (var path in paths)
            {
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = "cat",
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = path,
                };

                var process = new Process { StartInfo = processStartInfo, };
                process.Start();
                await process.WaitForExitAsync();
                var output = await process.StandardOutput.ReadToEndAsync();

                // Empty output, such as when cat fails and writes only to stderr, fails to parse
                // and returns false. Exceptions from starting cat are not caught here, so they end
                // Handle with that exception.
                if (!int.TryParse(output.Trim(), out var inotifyValue) || inotifyValue < 16384)
                {
                    return false;
                }
            }

            // Reached only when both files parsed to 16384 or more.
            return true;
        }
    }
}
