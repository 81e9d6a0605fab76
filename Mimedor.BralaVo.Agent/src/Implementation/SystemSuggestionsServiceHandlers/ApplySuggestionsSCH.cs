/*
 * Applies selected system suggestions by building one PowerShell script, with one line per
 * suggestion type, and launching it through an elevated powershell.exe. On Windows the script is
 * assembled and started. On Linux the call throws NotSupportedException, and on any other platform
 * it returns without doing anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SystemSuggestionsService;

namespace Mimedor.BralaVo.Agent.Implementation.SystemSuggestionsServiceHandlers
{
    public class ApplySuggestionsSCH
    {
        public ApplySuggestionsSCH()
        {
        }

        /// <summary>
        /// Nothing is awaited, so the work runs synchronously on the caller's thread and the
        /// cancellation token is never consulted.
        /// </summary>
        public async Task Handle(List<SystemSuggestionType> types, CancellationToken cancellationToken = default)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                ApplyOnWindows(types);
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                throw new NotSupportedException("Elevated process launching not supported on Linux");
            }
        }

        [SupportedOSPlatform("windows")]
        private static void ApplyOnWindows(List<SystemSuggestionType> types)
        {
            var sb = new StringBuilder();

            // An unknown type throws before Process.Start, so a list with one bad entry applies
            // nothing; an empty list still starts PowerShell with an empty script block.
            foreach (var type in types)
            {
                switch (type)
                {
                    case SystemSuggestionType.WindowsLongPaths:
                        sb.AppendLine("New-ItemProperty -Path \"HKLM:\\SYSTEM\\CurrentControlSet\\Control\\FileSystem\" -Name \"LongPathsEnabled\" -Value 1 -PropertyType DWORD -Force");
                        break;
                    case SystemSuggestionType.GitLongPaths:
                        sb.AppendLine("git config --system core.longpaths true");
                        break;
                    default:
                        throw new Exception($"Unknown type: {type}");
                }
            }

            // Verb runas with UseShellExecute requests an elevated process, which writing under
            // HKLM and changing system-wide git config both need. The process is not waited on, so
            // its exit code is not observed here.
            Process.Start(new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Verb = "runas",
                Arguments = $"-NoProfile -ExecutionPolicy Bypass -Command \"& {{ {sb} }}\"",
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden
            });
        }
    }
}
