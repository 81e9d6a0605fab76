/*
 * Walks a root folder recursively and packages every .imodspec as a module, then every .iatspec as
 * an application template, so all modules are built before any template. Any spec with a .mimedor
 * folder on its path relative to the root is skipped. Trailing directory separators are trimmed
 * from the folder arguments before they are passed on.
 */
namespace Mimedor.BralaVo.Packager.Packaging;

using System.IO;
using System.Linq;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

public class PackAll
{
    public static void Run(string rootFolder, string destinationFolder, string configurationValue, string idValue, string outDirValue, ILog log)
    {
        log.Debug($"Packager.PackAll method");
        log.Debug($"rootFolder={rootFolder}");
        log.Debug($"destinationFolder={destinationFolder}");
        log.Debug($"configurationValue={configurationValue}");
        log.Debug($"idValue={idValue}");
        log.Debug($"outDirValue={outDirValue}");

        // The search covers all subfolders; a .mimedor segment anywhere in the relative path
        // excludes the file, e.g. a/.mimedor/b/x.imodspec is skipped but a/.mimedorx/x.imodspec is
        // not. Forward slashes are converted first so the split works with either separator.
        foreach (var file in Directory.EnumerateFiles(rootFolder.TrimEnd(Path.DirectorySeparatorChar), "*.imodspec", SearchOption.AllDirectories))
        {
            // Check that the path doesn't contain a folder called .mimedor.
            if (Path.GetRelativePath(rootFolder, file).Replace('/', Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar).Contains(".mimedor"))
            {
                log.Info($"Ignoring {Path.GetFullPath(file)} due to being in .mimedor folder");
                continue;
            }

            log.Info($"Packaging module for {Path.GetFullPath(file)}");
            // The same configuration, id and outDir are passed to every module spec; a blank id
            // lets each spec fall back to its own file name.
            Module.ModulePackager.CreatePackage(file, destinationFolder.TrimEnd(Path.DirectorySeparatorChar), configurationValue, idValue, outDirValue.TrimEnd(Path.DirectorySeparatorChar), log);
        }
        foreach (var file in Directory.EnumerateFiles(rootFolder.TrimEnd(Path.DirectorySeparatorChar), "*.iatspec", SearchOption.AllDirectories))
        {
            // Check that the path doesn't contain a folder called .mimedor.
            if (Path.GetRelativePath(rootFolder, file).Replace('/', Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar).Contains(".mimedor"))
            {
                log.Info($"Ignoring {Path.GetFullPath(file)} due to being in .mimedor folder");
                continue;
            }

            log.Info($"Packaging template for {Path.GetFullPath(file)}");
            // Templates get only the spec path and the destination; the variables are not used for
            // them.
            Packaging.ApplicationTemplate.ApplicationTemplatePackager.Pack(file, destinationFolder.TrimEnd(Path.DirectorySeparatorChar), log);
        }
    }
}
