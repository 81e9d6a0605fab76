/*
 * Asks Git which end-of-line setting its attributes give each of a set of files, and returns a map
 * from each absolute path to LF, CR, CRLF or null. It finds the repository root by running `git
 * rev-parse --show-toplevel` from the nearest existing folder of the output root. It then pipes
 * paths relative to that root into one `git check-attr --stdin eol` process and parses the
 * replies. The async work sits behind a blocking public wrapper. Failures such as Git being absent
 * or the folder lying outside a repository are logged at debug level and yield null for every
 * path.
 */
using EditorConfig.Core;
using Mimedor.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Logging = Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory.LineEndingDetection;

internal class GitAttributesEolChecker
{
    /// <summary>
    /// Blocks the calling thread until the async lookup finishes. That method catches its own
    /// exceptions, so in the failure cases it handles, callers get a dictionary instead of an
    /// exception.
    /// </summary>
    public static Dictionary<string, EndOfLine?> GetGitEndOfLinesOptions(string[] absolutePaths, string absoluteOutputRoot)
    {
        return GetGitEndOfLinesOptionsPrivate(absolutePaths, absoluteOutputRoot).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Walks up from path until it names an existing directory: for /out/new/sub, where only /out
    /// exists, it returns the /out folder. It throws once going up no longer changes the path,
    /// which means no folder on the way to the root exists.
    /// </summary>
    public static string GetFirstExistingDirectory(string path)
    {
        var result = path;
        while (!Directory.Exists(result))
        {
            var parent = Path.GetFullPath(Path.Join(result, "../"));
            if (parent == result)
            {
                throw new Exception($"Could not find existing directory when searching parent folders of {path}");
            }
            result = parent;
        }

        return result;
    }

    private static async Task<Dictionary<string, EndOfLine?>> GetGitEndOfLinesOptionsPrivate(string[] absolutePaths, string absoluteOutputRoot)
    {
        try
        {
            // Git has to be started in a folder that exists, and the output root may not have been
            // created yet.
            var firstExistingDirectory = GetFirstExistingDirectory(absoluteOutputRoot);

            var processStartInfo = new ProcessStartInfo
            {
                FileName = "git",
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = firstExistingDirectory,
                ArgumentList = { "rev-parse", "--show-toplevel" },
            };
            var getRepoRootProcess = new Process
            {
                StartInfo = processStartInfo,
            };
            getRepoRootProcess.Start();
            // Stdout is read only after git exits. A run outside a repository prints nothing
            // there, and the next check turns that into an all-null result.
            await getRepoRootProcess.WaitForExitAsync();
            var output = await getRepoRootProcess.StandardOutput.ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(output))
            {
                return absolutePaths.ToDictionary(x => x, _ => (EndOfLine?)null);
            }
            // Trimmed to drop the newline git prints after the path, so GetRelativePath below gets
            // a clean root.
            var repositoryRoot = Path.GetFullPath(output.Trim());

            // Keys are repository-relative paths with forward slashes, the form check-attr echoes
            // back, so each reply line can be matched to its absolute path. For example, root
            // C:\repo and C:\repo\src\a.cs give the key src/a.cs. Distinct stops repeated inputs
            // from making ToDictionary throw on a duplicate key.
            var absolutePathsByRelative = absolutePaths
                .Distinct()
                .ToDictionary(absolutePath => Path.GetRelativePath(repositoryRoot, absolutePath).Replace('\\', '/'),
                    absolutePath => absolutePath);

            var gitCheckAttrProcessStartInfo = new ProcessStartInfo
            {
                FileName = "git",
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = repositoryRoot,
                ArgumentList = { "check-attr", "--stdin", "eol" },
            };
            var results = new Dictionary<string, EndOfLine?>(absolutePathsByRelative.Count);

            using var process = new Process();

            var stdErrorLines = new List<string>();
            // Runs for each stdout line, which looks like "src/a.cs: eol: crlf". The text before
            // ": eol: " is looked up, and lines for paths that were not requested are ignored.
            process.OutputDataReceived += (_, e) =>
            {
                if (string.IsNullOrWhiteSpace(e.Data))
                {
                    return;
                }
                var lineParts = e.Data.Split(": eol: ");
                var relativePath = lineParts[0];
                var eolValue = lineParts[1];
                if (!absolutePathsByRelative.TryGetValue(relativePath, out var absolutePath))
                {
                    return;
                }
                // "unspecified" and any other value map to null, meaning Git gives no usable line
                // ending for that file.
                results.Add(
                    absolutePath,
                    eolValue switch
                    {
                        "lf" => EndOfLine.LF,
                        "cr" => EndOfLine.CR,
                        "crlf" => EndOfLine.CRLF,
                        "unspecified" => null,
                        _ => null,
                    });
            };
            // Stderr lines are collected, not ignored, so that after git exits they can fail the
            // whole lookup.
            process.ErrorDataReceived += (_, e) =>
            {
                if (e.Data == null)
                {
                    return;
                }
                stdErrorLines.Add(e.Data);
            };
            process.StartInfo = gitCheckAttrProcessStartInfo;
            process.Start();
            // Reading starts before any path is written, so git's output is consumed while input
            // is still being sent.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            var sw = process.StandardInput;
            try
            {

                foreach (var relativePath in absolutePathsByRelative.Keys)
                {
                    await sw.WriteAsync(relativePath);
                    await sw.WriteAsync('\n');
                }
                await sw.FlushAsync();
                // Closing stdin tells git the list is complete. Without it, git keeps waiting for
                // more paths and WaitForExitAsync would not return.
                sw.Close();
                await process.WaitForExitAsync();
                // Any stderr output throws, and so does a count of answered paths that differs
                // from the number sent. The outer catch turns both into the all-null result.
                if (stdErrorLines.Count > 0)
                {
                    throw new Exception($"The following error lines were output by git:{Environment.NewLine}{string.Join(Environment.NewLine, stdErrorLines)}");
                }

                if (results.Count != absolutePathsByRelative.Count)
                {
                    throw new InvalidOperationException($"The number of results from the git process ({results.Count}) did not match the requested ({absolutePathsByRelative.Count})");
                }
                return results;
            }
            finally
            {
                await sw.DisposeAsync();
            }

        }
        catch (Exception ex)
        {
            // Logged only at debug level because a missing Git or a folder outside a repository is
            // an expected case here.
            Logging.Log.Debug($"An exception occurred while attempting use Git to determine file attributes. This is to be expected if Git is not installed or the ValreTix Application is not outputting to a folder within a Git repository. Otherwise review the exception below for more information and optionally contact ValreTix support at https://support.example/ for assistance:{Environment.NewLine}{Environment.NewLine}{ex}");
            return absolutePaths.ToDictionary(x => x, _ => (EndOfLine?)null);
        }
    }
}
