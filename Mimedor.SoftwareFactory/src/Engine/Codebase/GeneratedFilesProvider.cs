/*
 * GeneratedFilesProvider finds the generated source files that belong to a metadata element or to
 * a template. The constructor reads the application's output log once and builds a single map from
 * model ids and correlation-id prefixes to absolute file paths under the output folder. Lookups
 * then read each mapped file from disk at call time and return it with a path relative to that
 * folder. CodebaseFile is the plain holder returned for each file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.Metadata.Models;
using Mimedor.Utils.Logging;
using IOPath = System.IO.Path;

#nullable enable

namespace Mimedor.SoftwareFactory.Engine.Codebase
{
    public class GeneratedFilesProvider : IGeneratedFilesProvider
    {
        /// <summary>
        /// Absolute output root; stored paths are joined to it, and returned paths are made
        /// relative to it again.
        /// </summary>
        private readonly string _basePath;

        /// <summary>
        /// Dictionary Key is "modelId" or the output template's "correlation Id".
        /// Dictionary Value should be an arry of filepath that corresponde with the Key.
        /// </summary>
        private readonly Dictionary<string, string[]> _fileMap = new();

        public GeneratedFilesProvider(IApplicationConfig applicationConfig)
        {
            _basePath = IOPath.GetFullPath(IOPath.Combine(applicationConfig.DirectoryPath, applicationConfig.OutputLocation));

            // A missing log leaves the map empty.
            var generatedFiles = OutputLogPersistable.TryLoad(applicationConfig.FilePath);

            if (generatedFiles is null)
            {
                Log.Warning($"Output Log file could not be found for application '{applicationConfig.Name}'. Run a Software Factory for this application for it to be created.");
                return;
            }

            // Each file is listed under every model it names; for example, a file "a.cs" with
            // models M1 and M2 gives M1 → [root/a.cs] and M2 → [root/a.cs].
            _fileMap = generatedFiles.Files
                .SelectMany(x => x.Models, (file, model) => (file, model))
                .GroupBy(x => x.Item2.Id)
                .ToDictionary(x => x.Key, x => x.Select(i => IOPath.Combine(_basePath, i.Item1.RelativePath)).ToArray());

            // Files are grouped by the text before the first '#', so correlation ids "T1#x" and
            // "T1#y" both end up under the key "T1".
            foreach (var path in generatedFiles.Files
                         .GroupBy(x => x.CorrelationId.Split('#', StringSplitOptions.RemoveEmptyEntries)[0])
                         .ToDictionary(x => x.Key, x => x.Select(i => IOPath.Combine(_basePath, i.RelativePath)).ToArray()))
            {
                // Add throws if a correlation prefix equals a model id that is already a key.
                _fileMap.Add(path.Key, path.Value);
            }
        }

        public IEnumerable<ICodebaseFile> GetFilesForMetadata(ICanBeReferencedType element)
        {
            var result = new List<ICodebaseFile>();
            if (!_fileMap.ContainsKey(element.Id))
            {
                Log.Warning($"No source code files correlating element: '{element.DisplayText}' [{element.Id}]");
                // An unknown id is logged and gives an empty list, not an exception.
                return result;
            }

            result.AddRange(CorrelatedFiles(_fileMap, element.Id)
                .Select(x => CreateCodebaseFile(x.FilePath, null, x.FileCode)));

            return result;
        }

        public IEnumerable<ICodebaseFile> GetFilesForTemplate(string templateId)
        {
            if (!_fileMap.ContainsKey(templateId))
            {
                Log.Warning($"No source code files correlating to template: {templateId}");
                return System.Array.Empty<ICodebaseFile>();
            }

            return CorrelatedFiles(_fileMap, templateId)
                .Select(x => CreateCodebaseFile(x.FilePath, null, x.FileCode))
                .ToList();
        }

        private static List<(string FilePath, string FileName, string? FileCode)> CorrelatedFiles(Dictionary<string, string[]> fileMap, string modelId)
        {
            // Files are read at call time; a mapped path that no longer exists gives null content
            // instead of failing.
            return fileMap[modelId].Select(x => (FilePath: x, FileName: IOPath.GetFileNameWithoutExtension(x), FileCode: FileSystem.Exists(x) ? FileSystem.ReadAllText(x) : null)).ToList();
        }

        private ICodebaseFile CreateCodebaseFile(string absoluteFilePath, string? fileExplanation, string? fileContent)
        {
            // The explanation is always null from the callers here.
            return new CodebaseFile(IOPath.GetRelativePath(_basePath, absoluteFilePath), fileExplanation, fileContent);
        }
    }

    public class CodebaseFile : ICodebaseFile
    {
        public CodebaseFile(string filePath, string? fileExplanation, string? content)
        {
            FilePath = filePath;
            FileExplanation = fileExplanation;
            Content = content;
        }

        public string? FileExplanation { get; set; }
        public string? FilePath { get; set; }
        public string? Content { get; set; }

        public override string ToString()
        {
            // A null explanation prints as empty parentheses, for example "src/a.cs ()".
            return $"{FilePath} ({FileExplanation})";
        }
    }
}
