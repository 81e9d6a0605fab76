/*
 * Chooses the newline string for each output file by combining Git attribute settings with
 * .editorconfig rules. The .editorconfig rules come from the content of the .editorconfig files
 * among the outputs. The result maps each absolute target path to "\r", "\r\n" or "\n", or to the
 * platform newline when neither source sets one.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using EditorConfig.Core;
using Mimedor.Engine;
using Mimedor.SoftwareFactory.Templates;
using Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory.LineEndingDetection;

internal static class LineEndingsHelper
{
    public static Dictionary<string, string> GetLineEndingsByAbsolutePath(
        IReadOnlyCollection<IOutputFile> outputFiles,
        string absoluteOutputRoot)
    {
        // collect absolute file paths
        var filePathsToConsider = outputFiles.Select(x => Path.GetFullPath(x.TargetFilePath)).ToArray();

        // get Git'y line endings, which will largely be in use when the project was previously generated.
        var gitLineEndings = GitAttributesEolChecker.GetGitEndOfLinesOptions(
            filePathsToConsider,
            absoluteOutputRoot);

        // get .editorconfig file contents, which will be used during this formatting run.
        var editorConfig = new EditorConfigParser(
            outputFiles
                .Where(x => string.Equals(x.FileMetadata.FileNameWithExtension(), ".editorconfig", System.StringComparison.OrdinalIgnoreCase))
                .Select(x => (x.TargetFilePath, x.Content))
                .ToArray());

        var editorConfigLineEndings = editorConfig.Parse(filePathsToConsider).ToDictionary(
            keySelector: x => x.FileName,
            elementSelector: x => x.EndOfLine);

        // ToDictionary throws if two output files resolve to the same absolute path.
        return filePathsToConsider.ToDictionary(
            keySelector: path => path,
            elementSelector: path =>
            {
                var gitLineEnding = gitLineEndings[path];
                var editorConfigLineEnding = editorConfigLineEndings[path];
                // The warning fires only when both sources give a value and those values differ; a
                // value from only one source is used silently.
                if (gitLineEnding != editorConfigLineEnding
                    && gitLineEnding.HasValue 
                    && editorConfigLineEnding.HasValue)
                {
                    Log.Warning($"The detected line ending style to use for [{path}] differs between Git " +
                                $"({gitLineEnding}) and from .editorconfig settings ({editorConfigLineEnding}). The Software " +
                                $"Factory will replace all line endings with that of the .editorconfig " +
                                $"settings.");
                }

                // .editorconfig wins over Git: Git LF with .editorconfig CRLF yields "\r\n", Git
                // LF with no .editorconfig rule yields "\n", and neither yields
                // Environment.NewLine.
                var lineEnding = editorConfigLineEnding ?? gitLineEnding;
                return lineEnding switch
                {
                    null => System.Environment.NewLine,
                    EndOfLine.CR => "\r",
                    EndOfLine.CRLF => "\r\n",
                    EndOfLine.LF => "\n",
                    _ => throw new System.InvalidOperationException($"Unknown type: {lineEnding}")
                };
            });
    }
}
