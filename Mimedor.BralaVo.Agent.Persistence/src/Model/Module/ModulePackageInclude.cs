/*
 * Adds a package to a module bundle: it loads the package file when constructed, lists every file
 * in the package's folder with its destination path in the bundle, and produces an index entry
 * that points at the installed copy. Every bundle path goes under packages/{Name}__{short id}, and
 * the file entries and the index entry's location share that folder. GetModuleDependencies reports
 * the modules that the package's references name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    /// <summary>
    /// Include a "Package" in the module bundle. A "Package" being <see cref="PackageModelPersistable"/> or its
    /// respective <c>package.config</c> file.
    /// </summary>
    internal class ModulePackageInclude : IModuleInclude
    {
        /// <summary>
        /// The targets are copied to an array once, so a lazy sequence passed to the constructor is
        /// enumerated only here.
        /// </summary>
        private readonly ModuleIncludeTarget[] _targets;
        private readonly PackageModelPersistable _package;

        public static string FileExtension => "pkg.config";
        
        public ModulePackageInclude(string file, IEnumerable<ModuleIncludeTarget> targets)
        {
            _targets = targets.ToArray();
            // Loading happens in the constructor, so later members work from this snapshot of the
            // package file.
            _package = PackageModelPersistable.Load(file, true);
        }

        /// <summary>
        /// Walks every file under the package file's directory, including subfolders. For example,
        /// for a package named Pkg whose file sits in /src/Pkg, the file /src/Pkg/sub/a.txt goes to
        /// packages/Pkg__{short id}/sub/a.txt. The result is materialized so the directory is read
        /// once per call.
        /// </summary>
        public IReadOnlyCollection<FileEntry> GetFileEntries()
        {
            var packageDirectory = Path.GetDirectoryName(_package.AbsolutePath);

            var result = Directory.EnumerateFiles(packageDirectory, "*", SearchOption.AllDirectories)
                .Select(filePath =>
                {
                    var filePackagePath = Path.GetRelativePath(packageDirectory, filePath);
                    return new FileEntry(
                        filePath,
                        Path.Combine 
                            (
                                "packages",
                                $"{_package.Name}__{PackageModelPersistable.ToShortGuid(_package.Id)}",
                                filePackagePath
                            )
                        );
                })
                .ToList();

            return result;
        }

        public ModuleIndexEntry ToIndexEntry() =>
            new()
            {
                Type = ModuleIndexEntryType.Package,
                Id = _package.Id,
                Name = _package.Name,
                Location = GetInstallationLocation(),
                Targets = _targets
            };

        /// <summary>
        /// Reference module names that are null or empty are dropped; duplicates are kept.
        /// </summary>
        public IReadOnlyCollection<string> GetModuleDependencies()
        {
            return _package.References.Select(s => s.Module).Where(p => !string.IsNullOrEmpty(p)).ToArray();
        }
        
        /// <summary>
        /// Joins the same folder used by GetFileEntries with the package file's own name, so the
        /// location names that file's copy in the bundle.
        /// </summary>
        private string GetInstallationLocation()
        {
            return Path.Combine("packages", $"{_package.Name}__{PackageModelPersistable.ToShortGuid(_package.Id)}", Path.GetFileName(_package.AbsolutePath));
        }
    }
}
