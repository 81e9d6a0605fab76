/*
 * Opens a file, project or solution in Visual Studio through its COM automation model, preferring
 * an already running instance and starting devenv.exe only when no running instance takes the
 * file. The public entry point serialises callers, moves the work onto an STA thread and installs
 * a message filter so busy instances are retried. It then tries a chain of strategies in order:
 * instances holding the matching solution, any instance whose solution contains the file, a newly
 * launched instance with the nearest solution, and finally devenv /Edit. Running instances are
 * found by scanning the Running Object Table. After opening, the caret can be moved to a line, a
 * line and column, or a text match.
 */
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using EnvDTE;
using EnvDTE80;
using Mimedor.Templates.Interfaces;
using Process = System.Diagnostics.Process;
using Thread = System.Threading.Thread;

namespace Mimedor.BralaVo.IdeIntegration.Vs;

public class VsDteHelper
{
    /// <summary>
    /// Used only by TryOpenFileInExistingInstance, so one attempt at a time enumerates, launches or
    /// drives instances, and two callers cannot both start devenv for the same solution before
    /// either sees it running.
    /// </summary>
    private static readonly object Lock = new object();

    /// <summary>
    /// Returns true once an instance shows the target or a devenv /Edit process was started, and
    /// false when every strategy fails. A .sln path is only matched or launched as a solution.
    /// Invalid location pairs and COM errors outside the guarded loops propagate to the caller.
    /// </summary>
    public static bool TryOpenFileInExistingInstance(string filePath, MetadataCorrelationLocationType? locationType, string locationValue)
    {
        lock (Lock)
        {
            return RunInSta(() =>
            {
                // COM's IMessageFilter handling will take care of retrying failed calls that have returned
                // SERVERCALL_RETRYLATER more reliably than writing a custom retrying wrapper.
                using var filter = new OleMessageFilterScope();

                // Backslashes are needed because TryOpenProject compares project file names as
                // plain strings, while PathEquals would accept either separator.
                filePath = filePath.Replace('/', '\\');

                if (IsSolution(filePath))
                {
                    foreach (var candidate in GetRunningVsInstances())
                    {
                        try
                        {
                            // Reading Solution on a busy or closing instance can throw
                            // COMException, so each candidate is tried on its own and a failure
                            // moves on to the next one.
                            if (PathEquals(candidate.Solution?.FullName, filePath))
                            {
                                ActivateMainWindow(candidate);
                                return true;
                            }
                        }
                        catch (COMException)
                        {
                            // ignore instances in an unrecoverable/busy state
                        }
                    }

                    if (TryLaunchVsWithSolution(filePath, out _))
                    {
                        // Polls for up to 60 seconds. If the solution has not shown up by then,
                        // false is returned even though the started devenv keeps running.
                        var launchedSln = WaitForInstanceWithSolution(filePath, timeoutMs: 60_000);
                        if (launchedSln is not null)
                        {
                            ActivateMainWindow(launchedSln);
                            return true;
                        }
                    }

                    return false;
                }

                // Null when no .sln exists in the file's folder or any ancestor; then only the
                // any-instance search and devenv /Edit remain.
                var solutionPath = FindNearestSolution(filePath);

                if (!string.IsNullOrEmpty(solutionPath))
                {
                    foreach (var candidate in GetRunningVsInstances())
                    {
                        try
                        {
                            // The solution check comes first, so OpenTargetInDte runs only on
                            // instances owning this file's solution. Through its raw-open fallback
                            // it succeeds even for files outside every project.
                            if (PathEquals(candidate.Solution?.FullName, solutionPath) && OpenTargetInDte(candidate, filePath, locationType, locationValue))
                            {
                                ActivateMainWindow(candidate);
                                return true;
                            }
                        }
                        catch (COMException)
                        {
                            // ignore instances in an unrecoverable/busy state
                        }
                    }
                }

                // Comes after the solution-matched instances, so an instance with an unrelated
                // solution that includes the file is used only when none of those matched.
                if (TryOpenInAnyExistingInstance(filePath, locationType, locationValue))
                {
                    return true;
                }

                // A launch here is tried only when no running instance opened the file. If the
                // 60-second wait ends without a match, devenv /Edit is still tried next.
                if (!string.IsNullOrEmpty(solutionPath) && TryLaunchVsWithSolution(solutionPath, out _))
                {
                    var launched = WaitForInstanceWithSolution(solutionPath, timeoutMs: 60_000);
                    if (launched is not null && OpenTargetInDte(launched, filePath, locationType, locationValue))
                    {
                        ActivateMainWindow(launched);
                        return true;
                    }
                }

                // Last resort: succeeds as soon as devenv.exe is found and started with /Edit,
                // without confirming the file opened or moving to the location.
                if (TryDevenvEdit(filePath))
                {
                    return true;
                }

                return false;
            });
        }
    }

    private static bool IsSolution(string path) => path.EndsWith(".sln", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// For a .sln, opens it only when the instance does not already have it. Project files go
    /// through TryOpenProject, project items through TryOpenFile, and anything else is opened as a
    /// loose file, so only an unmatched .csproj returns false.
    /// </summary>
    private static bool OpenTargetInDte(DTE dte, string filePath, MetadataCorrelationLocationType? locationType, string locationValue)
    {
        if (IsSolution(filePath))
        {
            if (!PathEquals(dte.Solution?.FullName, filePath))
            {
                dte.Solution.Open(filePath);
            }
            return true;
        }

        if (filePath.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase))
        {
            return TryOpenProject(filePath, dte);
        }

        // On an instance without a solution the lookup yields null and the file is opened raw
        // below.
        var projectItem = dte.Solution?.FindProjectItem(filePath);
        if (projectItem is not null)
        {
            return TryOpenFile(filePath, locationType, locationValue, dte);
        }

        // Fallback: open raw file (even if not in a project)
        dte.ItemOperations.OpenFile(filePath, Constants.vsViewKindPrimary);
        NavigateIfRequested(dte, locationType, locationValue);
        return true;
    }

    /// <summary>
    /// Asks every running instance in turn, whatever solution it holds, and stops at the first
    /// success; a .sln returns false at once.
    /// </summary>
    private static bool TryOpenInAnyExistingInstance(string filePath, MetadataCorrelationLocationType? locationType, string locationValue)
    {
        if (IsSolution(filePath))
            return false;

        foreach (var candidate in GetRunningVsInstances())
        {
            var attempts = 0;
            // An instance gets at most five attempts, 100 ms apart, and only while the error
            // message carries the retry-later HRESULT. An instance lacking the file is left after
            // one try, and any other COMException escapes the method.
            while (attempts < 5) // retry a few times if the instance is busy (RPC_E_SERVERCALL_RETRYLATER)
            {
                try
                {
                    var opened = filePath.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase)
                        ? TryOpenProject(filePath, candidate)
                        : TryOpenFile(filePath, locationType, locationValue, candidate);

                    if (opened)
                    {
                        ActivateMainWindow(candidate);
                        return true;
                    }

                    // could not open: no retry needed for that instance
                    break;
                }
                catch (COMException ex) when (ex.Message.Contains("(0x8001010A (RPC_E_SERVERCALL_RETRYLATER))"))
                {
                    attempts++;
                    Thread.Sleep(100);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Both parts absent means nothing to do, and exactly one present throws
    /// InvalidOperationException. With no active document, nothing happens.
    /// </summary>
    private static void NavigateIfRequested(DTE dte, MetadataCorrelationLocationType? locationType, string locationValue)
    {
        if (!locationType.HasValue && string.IsNullOrWhiteSpace(locationValue))
        {
            return;
        }

        if (locationType.HasValue && string.IsNullOrWhiteSpace(locationValue))
        {
            throw new InvalidOperationException($"{nameof(locationValue)} must be specified when {locationType} is specified");
        }

        if (!string.IsNullOrWhiteSpace(locationValue) && !locationType.HasValue)
        {
            throw new InvalidOperationException($"locationType must be specified when {locationValue} is specified");
        }

        if (dte.ActiveDocument is not { } doc)
        {
            return;
        }

        if (locationType.HasValue)
        {
            switch (locationType.Value)
            {
                case MetadataCorrelationLocationType.Line:
                case MetadataCorrelationLocationType.LineAndColumn:
                    var values = locationValue.Split(",").Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                    var textSelection = (TextSelection)doc.Selection;
                    switch (values.Length)
                    {
                        case 1:
                            textSelection.GotoLine(values[0], Select: false);
                            break;
                        case 2:
                            textSelection.MoveTo(values[0], values[1], Extend: false);
                            break;
                        default:
                            throw new InvalidOperationException($"Expected 1 or 2 comma separated values for '{locationValue}' but got {values.Length}");
                    }

                    break;
                // Any other enum value behaves like TextMatch; only FindWhat is set, so the
                // instance's other Find options stay as they were.
                case MetadataCorrelationLocationType.TextMatch:
                default:
                    dte.Find.FindWhat = locationValue;
                    dte.Find.Execute();
                    break;
            }
        }
    }

    /// <summary>
    /// Starts at the path itself when it is a directory, otherwise at the file's folder, and climbs
    /// toward the root. For C:\repo\src\A\Foo.cs with C:\repo\Repo.sln it checks A, then src, then
    /// repo. With several .sln files in one folder, the first enumerated wins.
    /// </summary>
    private static string? FindNearestSolution(string path)
    {
        var dir = Directory.Exists(path) ? new DirectoryInfo(path) : new FileInfo(path).Directory;
        while (dir is not null)
        {
            var sln = dir.EnumerateFiles("*.sln", SearchOption.TopDirectoryOnly).FirstOrDefault();
            if (sln is not null)
            {
                return sln.FullName;
            }

            dir = dir.Parent;
        }

        return null;
    }

    /// <summary>
    /// Starts devenv.exe with the solution as its only argument and returns without waiting; false
    /// when no devenv.exe was found or Process.Start returned null.
    /// </summary>
    private static bool TryLaunchVsWithSolution(string solutionPath, out Process? process)
    {
        process = null;
        var exe = LocateDevenv();
        if (exe is null || !File.Exists(exe))
        {
            return false;
        }

        process = Process.Start(new ProcessStartInfo
        {
            FileName = exe,
            ArgumentList = { solutionPath },
            UseShellExecute = false,
        });

        return process is not null;
    }

    private static bool TryDevenvEdit(string filePath)
    {
        var exe = LocateDevenv();
        if (exe is null || !File.Exists(exe))
        {
            return false;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = exe,
            ArgumentList = { "/Edit", filePath },
            UseShellExecute = false
        });
        return true;
    }

    /// <summary>
    /// Polls the Running Object Table every 300 ms until an instance reports the solution, so a
    /// 60,000 ms timeout allows about 200 rounds. Time is checked only between rounds. COM errors
    /// from instances still starting are ignored.
    /// </summary>
    private static DTE2? WaitForInstanceWithSolution(string solutionPath, int timeoutMs)
    {
        var sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < timeoutMs)
        {
            foreach (var candidate in GetRunningVsInstances())
            {
                try
                {
                    if (PathEquals(candidate.Solution?.FullName, solutionPath))
                    {
                        return (DTE2)candidate;
                    }
                }
                catch (COMException)
                {
                }
            }

            Thread.Sleep(300);
        }

        return null;
    }

    /// <summary>
    /// First asks the installer's vswhere.exe for the latest installation of any product with the
    /// MSBuild component, and accepts it only if Common7\IDE\devenv.exe exists there. Any failure
    /// while doing so is swallowed. Otherwise the fixed 2022 Community, Professional and Enterprise
    /// paths are checked in that order; null when none exists.
    /// </summary>
    private static string? LocateDevenv()
    {
        var vswhere = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Microsoft Visual Studio\Installer\vswhere.exe");
        string? result = null;
        if (File.Exists(vswhere))
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = vswhere,
                    Arguments = "-latest -requires Microsoft.Component.MSBuild -products * -property installationPath",
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };
                using var p = Process.Start(psi)!;
                var path = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit(3000);
                if (!string.IsNullOrWhiteSpace(path))
                {
                    var exe = Path.Combine(path, "Common7", "IDE", "devenv.exe");
                    if (File.Exists(exe))
                        result = exe;
                }
            }
            catch
            {
                // ignore and fallback
            }
        }

        result ??= new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Microsoft Visual Studio\2022\Community\Common7\IDE\devenv.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Microsoft Visual Studio\2022\Professional\Common7\IDE\devenv.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Microsoft Visual Studio\2022\Enterprise\Common7\IDE\devenv.exe")
            }
            .FirstOrDefault(File.Exists);

        return result;
    }

    /// <summary>
    /// False when either side is null or empty. Otherwise full paths are compared ignoring case, so
    /// C:/Repo/App.sln and c:\repo\APP.SLN match, with relative paths resolved against the current
    /// directory.
    /// </summary>
    private static bool PathEquals(string? a, string? b) =>
        !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b) &&
        string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Checks every project, including ones nested in containers via FlattenProjects, for a
    /// FileName equal to the path ignoring case but without normalisation. A match is opened as
    /// plain text through File.OpenFile, with the path quoted so spaces survive.
    /// </summary>
    private static bool TryOpenProject(string filePath, DTE dte)
    {
        foreach (var project in FlattenProjects(dte.Solution.Projects.Cast<Project>()))
        {
            if (project.FileName.Equals(filePath, StringComparison.OrdinalIgnoreCase))
            {
                dte.ExecuteCommand("File.OpenFile", $"\"{filePath}\" /e:\"Source Code (text) Editor\"");
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns false only when the path is not an item of this instance's solution; an open
    /// document is activated rather than reopened. The location checks run after the file is shown,
    /// so an invalid pair leaves it open and then throws. Navigation uses this item's document, not
    /// the active one.
    /// </summary>
    private static bool TryOpenFile(string filePath, MetadataCorrelationLocationType? locationType, string locationValue, DTE dte)
    {
        var file = dte.Solution.FindProjectItem(filePath);
        if (file is null)
        {
            return false;
        }

        if (file.get_IsOpen() && file.Document is not null)
        {
            file.Document.Activate();
        }
        else
        {
            dte.ItemOperations.OpenFile(filePath, Constants.vsViewKindPrimary);
        }

        if (locationType.HasValue && string.IsNullOrWhiteSpace(locationValue))
        {
            throw new InvalidOperationException($"{nameof(locationValue)} must be specified when {locationType} is specified");
        }

        if (!string.IsNullOrWhiteSpace(locationValue) && !locationType.HasValue)
        {
            throw new InvalidOperationException($"locationType must be specified when {locationValue} is specified");
        }

        if (locationType.HasValue)
        {
            switch (locationType.Value)
            {
                case MetadataCorrelationLocationType.Line:
                case MetadataCorrelationLocationType.LineAndColumn:
                    var values = locationValue.Split(",").Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                    switch (values.Length)
                    {
                        case 1:
                            ((TextSelection)file.Document.Selection).GotoLine(values[0], Select: false);
                            break;
                        case 2:
                            ((TextSelection)file.Document.Selection).MoveTo(values[0], values[1], Extend: false);
                            break;
                        default:
                            throw new InvalidOperationException($"Expected 1 or 2 comma separated comma values for '{locationValue}' but got {values.Length}");
                    }

                    break;
                case MetadataCorrelationLocationType.TextMatch:
                default:
                    dte.Find.FindWhat = locationValue;
                    dte.Find.Execute();
                    break;
            }
        }

        return true;
    }

    private static void ActivateMainWindow(DTE dteItem) => dteItem.MainWindow.Activate();

    /// <summary>
    /// Walks the Running Object Table one moniker at a time and keeps only entries whose display
    /// name has the Visual Studio DTE prefix. The list is built eagerly on every call; non-Windows
    /// platforms get an empty sequence.
    /// </summary>
    private static IEnumerable<DTE> GetRunningVsInstances()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return [];
        }

        var instances = new List<DTE>();
        NativeMethods.CreateBindCtx(reserved: 0, out var bindCtx);
        bindCtx.GetRunningObjectTable(out var runningObjectTable);
        runningObjectTable.EnumRunning(out var enumMoniker);
        var monikers = new IMoniker[1];
        var fetchedPtr = IntPtr.Zero;

        while (enumMoniker.Next(celt: 1, monikers, fetchedPtr) == 0)
        {
            var moniker = monikers[0];
            string? displayName = null;
            try
            {
                // A name that cannot be read leaves displayName null, and the prefix check below
                // skips it.
                moniker.GetDisplayName(bindCtx, null, out displayName);
            }
            catch (UnauthorizedAccessException)
            {
                // Some COM objects may have trouble - skip
            }

            if (displayName?.StartsWith("!VisualStudio.DTE.", StringComparison.Ordinal) != true)
            {
                continue;
            }

            // A matching entry that yields no object aborts the whole scan instead of being
            // skipped.
            runningObjectTable.GetObject(moniker, out var obj);
            if (obj is null)
            {
                throw new InvalidOperationException("Failed to get running object");
            }

            instances.Add((DTE)obj);
        }

        return instances;
    }

    // Ensure STA apartment execution for DTE COM work.
    private static bool RunInSta(Func<bool> work)
    {
        // On an STA thread the work runs inline. Otherwise a background STA thread runs it while
        // the caller blocks in Join, and any exception from the work is rethrown on the calling
        // thread.
        if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
        {
            return work();
        }

        bool result = false;
        Exception? error = null;
        var sta = new Thread(() =>
        {
            try
            {
                result = work();
            }
            catch (Exception ex)
            {
                error = ex;
            }
        });
        sta.SetApartmentState(ApartmentState.STA);
        sta.IsBackground = true;
        sta.Start();
        sta.Join();
        if (error is not null)
        {
            throw error;
        }

        return result;
    }

    /// <summary>
    /// Yields ordinary projects unchanged and replaces each project of the kind given by that GUID
    /// with its items' sub-projects, recursing so containers at any depth are flattened. Items
    /// without a SubProject are skipped, and enumeration is lazy, so the COM calls happen while
    /// iterating.
    /// </summary>
    internal static IEnumerable<Project> FlattenProjects(IEnumerable<Project> projects)
    {
        foreach (var project in projects)
        {
            if (project.Kind != "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}")
            {
                yield return project;
                continue;
            }

            var subProjects = project.ProjectItems.Cast<ProjectItem>()
                .Where(x => x.SubProject is not null)
                .Select(x => x.SubProject);
            foreach (var subProject in FlattenProjects(subProjects))
            {
                yield return subProject;
            }
        }
    }

    // Filter to retry COM calls that are rejected due to server busy.
    private sealed class OleMessageFilterScope : IDisposable
    {
        /// <summary>
        /// The filter active on this thread before the scope; Dispose restores it, so disposal must
        /// happen on the thread that created the scope, which the using inside the STA work
        /// ensures.
        /// </summary>
        private readonly IOleMessageFilter? _old;

        public OleMessageFilterScope()
        {
            _old = Register(new OleMessageFilter());
        }

        public void Dispose()
        {
            Register(_old);
        }

        [DllImport("ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);

        private static IOleMessageFilter? Register(IOleMessageFilter filter)
        {
            CoRegisterMessageFilter(filter, out var previous);
            return previous;
        }

        [ComImport]
        [Guid("00000016-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleMessageFilter
        {
            [PreserveSig] int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);
            [PreserveSig] int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);
            [PreserveSig] int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
        }

        private sealed class OleMessageFilter : IOleMessageFilter
        {
            public int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo) => 0; // SERVERCALL_ISHANDLED

            /// <summary>
            /// Returning 100 for every retry-later rejection makes COM repeat the call after 100 ms
            /// with no limit on attempts. Any other rejection gets -1, which cancels the call so it
            /// fails.
            /// </summary>
            public int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
            {
                if (dwRejectType == 2) // SERVERCALL_RETRYLATER
                {
                    return 100; // retry after 100ms
                }

                return -1; // no retry
            }

            public int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType) => 2; // client handling
        }
    }

    private static class NativeMethods
    {
        [DllImport("ole32.dll")]
        public static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);
    }
}
