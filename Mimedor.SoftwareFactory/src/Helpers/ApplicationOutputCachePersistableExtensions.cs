/*
 * Brings the persisted output cache in line with the files produced by the current run. The
 * installed-module table is rebuilt from scratch, with every module marked not invalidated. Each
 * output file the user did not decline then gets its cache entry created or refreshed with its
 * content hash, template output hash and cache-invalidation hash. Any cache entry whose path was
 * not refreshed is removed.
 */
using System.Linq;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.SoftwareFactory.Engine.Output;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.SoftwareFactory.Templates;
using Mimedor.BralaVo.CrossCutting;
using System.Collections.Generic;
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Helpers;

public static class ApplicationOutputCachePersistableExtensions
{
    public static void Update(
        this ApplicationOutputCachePersistable outputCache,
        ConfirmFileChangesMessage confirmations,
        IOutputFile[] outputFiles,
        IEnumerable<IMimedorInstalledModule> installedModules)
    {
        outputCache.InstalledModulesById.Clear();
        foreach (var module in installedModules)
        {
            outputCache.InstalledModulesById.Add(module.ModuleId, new ApplicationOutputCacheModule
            {
                Invalidated = false,
                ModuleId = module.ModuleId
            });
        }

        var outputFilePaths = new HashSet<string>(outputFiles.Length);
        // ToDictionary throws if two confirmations share a FileName; files with no confirmation at
        // all are treated as accepted.
        var fileConfirmations = confirmations.Confirmations.ToDictionary(x => x.FileName);
        foreach (var outputFile in outputFiles)
        {
            var fullLocationPathWithFileName = outputFile.FileMetadata.GetFullLocationPathWithFileName();
            // A declined file is neither updated nor added to outputFilePaths, so the final loop
            // deletes its existing cache entry.
            if (fileConfirmations.TryGetValue(fullLocationPathWithFileName, out var confirmation) && !confirmation.PerformChange)
            {
                continue;
            }

            if (!outputCache.OutputFilesByPath.TryGetValue(fullLocationPathWithFileName, out var outputCacheFile))
            {
                outputCacheFile = new ApplicationOutputCacheFile { Path = fullLocationPathWithFileName };
                outputCache.OutputFilesByPath.Add(fullLocationPathWithFileName, outputCacheFile);
            }

            // Binary files hash their bytes; text files hash their final Content, not
            // TemplateOutput.
            outputCacheFile.OutputFileHash = outputFile is OutputBinaryFile binaryFile
                ? HashingHelper.InsecureHash(binaryFile.BinaryContent)
                : HashingHelper.InsecureHash(outputFile.Content);

            outputCacheFile.TemplateOutputHash = outputFile.TemplateOutputHash;
            outputCacheFile.CacheInvalidationHash = outputFile.CacheInvalidationHash;

            outputFilePaths.Add(fullLocationPathWithFileName);
        }

        // ToArray snapshots the stale keys first, so entries can be removed without changing the
        // collection while it is being enumerated.
        foreach (var path in outputCache.OutputFilesByPath.Keys.Where(path => !outputFilePaths.Contains(path)).ToArray())
        {
            outputCache.OutputFilesByPath.Remove(path);
        }
    }
}
