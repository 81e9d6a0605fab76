/*
 * Builds .imod zip packages for modules. CreatePackage from a spec path reads the imodspec text,
 * substitutes the $configuration$, $id$ and $outDir$ variables, deserializes the result and adds a
 * default file if none is listed. The configuration overload packages an already-loaded
 * configuration as it is. CreatePackageFromApplication derives the configuration from an
 * application, applies optional overrides and adds installed module dependencies. All three end in
 * CreatePackageInternal, which writes the library files, include files and resources, computes a
 * combined hash and adds a regenerated spec as the last entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;
using Mimedor.BralaVo.Packager.Utils;

namespace Mimedor.BralaVo.Packager.Packaging.Module;

public class ModulePackager
{
    /// <summary>
    /// Holds the argument names that correspond to the configuration, id and outDir values
    /// substituted into specs.
    /// </summary>
    public class ArgumentName
    {
        public const string OutDir = "outDir";
        public const string Id = "id";
        public const string Configuration = "configuration";
    }
    
    /// <summary>
    /// Packages the module specified by <paramref name="specPath"/>, and outputs into the folder
    /// <paramref name="destinationFolder"/>.
    /// </summary>
    public static void CreatePackage(string specPath, string destinationFolder, string configurationValue, string idValue, string outDirValue, ILog log)
    {
        log.Debug($"ModulePackager.CreatePackageInternal method");
        log.Debug($"specPath={specPath}");
        log.Debug($"destinationFolder={destinationFolder}");
        log.Debug($"configurationValue={configurationValue}");
        log.Debug($"idValue={idValue}");
        log.Debug($"outDirValue={outDirValue}");

        // outDir is normalised before substitution, and a null destination becomes an empty
        // string.
        outDirValue = PathHelper.EnsureUsesForwardSlashPathSeparator(outDirValue);
        destinationFolder ??= string.Empty;
        if (!File.Exists(specPath))
        {
            throw new Exception($"Could not find file {specPath}");
        }

        // Without an id argument, the spec file name minus its extension is used, e.g.
        // MyModule.imodspec gives id "MyModule".
        if (string.IsNullOrWhiteSpace(idValue))
        {
            idValue = Path.GetFileNameWithoutExtension(specPath);
        }

        // Variables are replaced in the raw text before XML parsing, so they work in any element
        // or attribute of the spec.
        var document = File.ReadAllText(specPath, Encoding.UTF8);
        document = ReplaceVariables(document, configurationValue, idValue, outDirValue, log);

        ModuleConfigurationPersistable moduleConfiguration;
        using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(document)))
        {
            // The substituted text is parsed, with the spec's full path passed along; AbsolutePath
            // is set to specPath as given, and Load is called only after that.
            moduleConfiguration = XmlSerializationHelper.LoadFromStream<ModuleConfigurationPersistable>(stream, Path.GetFullPath(specPath));
            moduleConfiguration.AbsolutePath = specPath;
            moduleConfiguration.Load();
        }

        // With no files listed, one default entry is added, e.g. outDir "bin/Release" and id "Foo"
        // give "bin/Release/Foo.dll".
        if (!moduleConfiguration.Files.Any())
        {
            log.Info("No entries under <files>, making default <file> entry with value of '$outDir$/$id$.dll'.");
            moduleConfiguration.Files.Add(new PackageFile()
            {
                Src = ReplaceVariables("$outDir$/$id$.dll", configurationValue, idValue, outDirValue, log)
            });
        }

        CreatePackageInternal(moduleConfiguration, destinationFolder, log);
    }

    /// <summary>
    /// Packages the <see cref="ModuleConfigurationPersistable"/> into the folder
    /// <paramref name="destinationFolder"/>.
    /// </summary>
    public static void CreatePackage(ModuleConfigurationPersistable moduleConfiguration, string destinationFolder, ILog log)
    {
        log.Debug($"ModulePackager.CreatePackage method");
        log.Debug($"moduleConfiguration={moduleConfiguration.AbsolutePath}");
        log.Debug($"destinationFolder={destinationFolder}");
        CreatePackageInternal(moduleConfiguration, destinationFolder, log);
    }

    /// <summary>
    /// Packages the Application specified by <paramref name="applicationPath"/> into the folder
    /// <paramref name="destinationFolder"/>.
    /// </summary>
    public static void CreatePackageFromApplication(string applicationPath, string destinationFolder, ILog log, string version = default, string authors = default, string iconUrl = default, string identifier = default)
    {
        log.Debug($"ModulePackager.CreatePackageFromApplication method");
        log.Debug($"applicationPath={applicationPath}");
        log.Debug($"destinationFolder={destinationFolder}");
        log.Debug($"version={version}");
        log.Debug($"identifier={identifier}");
        var config = ModuleConfigurationPersistable.CreateFromApplication(ApplicationPersistable.Load(applicationPath));
        // Each optional argument left null keeps the value taken from the application; any
        // non-null value, even an empty one, overrides it.
        if (version != null)
        {
            config.Version = version;
        }

        if (authors != null)
        {
            config.Authors = authors;
        }

        if (iconUrl != null)
        {
            config.IconUrl = iconUrl;
        }

        if (identifier != null)
        {
            config.Id = identifier;
        }

        // Collects the distinct module ids referenced across all includes.
        var moduleDependencies = new HashSet<string>();
        foreach (var include in config.GetIncludes())
        {
            foreach (var dependency in include.GetModuleDependencies())
            {
                moduleDependencies.Add(dependency);
            }
        }

        if (moduleDependencies.Any())
        {
            // Looks those ids up in modules.config in the application folder and adds each
            // installed one at its installed version with all flags false, unless the
            // configuration already lists that id.
            var installedModules = InstalledModules.Load(Path.Combine(config.DirectoryPath, "modules.config")).Modules.Where(p => moduleDependencies.Contains(p.ModuleId)).ToArray();
            foreach (var module in installedModules)
            {
                if (!config.Dependencies.Exists(p => p.ModuleId == module.ModuleId))
                {
                    config.Dependencies.Add(new ModuleDependency(module.ModuleId, module.Version, false, false, false, false, false));
                }
            }

            // The exclusive upper bound is the next major version of the running entry assembly,
            // e.g. 3.5.2 gives "[3.3.19-pre.0, 4.0.0-a)"; this range is set only when there are
            // dependencies.
            var currentVersion = Assembly.GetEntryAssembly().GetName().Version;
            var maxSupportedClientVersion = $"{currentVersion.Major + 1}.0.0-a";
            config.SupportedClientVersions = $"[3.3.19-pre.0, {maxSupportedClientVersion})";
        }

        CreatePackageInternal(config, destinationFolder, log);
    }
    private static void CreatePackageInternal(ModuleConfigurationPersistable moduleConfiguration, string destinationFolder, ILog log)
    {
        foreach (var fileEntry in moduleConfiguration.Files)
        {
            // Backslashes only raise a warning here, and packaging continues.
            if (fileEntry.Src.Contains(@"\"))
            {
                log.Warning($@"'\' detected in <file src=""...""/> source, please rather use platform agnostic '/': {fileEntry.Src}");
            }
        }
        
        foreach (var metadataInstall in moduleConfiguration.Metadata)
        {
            if (metadataInstall.Src.Contains(@"\"))
            {
                log.Warning($@"'\' detected in <metadata><install src=""...""/></metadata>, please rather use platform agnostic '/': {metadataInstall.Src}");
            }
        }

        if (!moduleConfiguration.Files.Any())
        {
            log.Info($@"No entries under <files>.");
        }
        var hash = new StringBuilder();
        // The hash starts from the configuration serialized before release notes, index entries
        // and Hash are filled in below, so those later changes don't feed into it.
        hash.Append(LocalHashingHelper.InsecureHash(XmlSerializationHelper.Serialize(moduleConfiguration, SerializationOptions.SuppressOutOfBandFileExtraction)));

        Directory.CreateDirectory(destinationFolder);

        // Named Id.Version.imod; an existing file is deleted first.
        var destinationFilePath = Path.Combine(destinationFolder, $"{moduleConfiguration.Id}.{moduleConfiguration.Version}.{ModuleConstants.MODULE_PACKAGE_FILE_EXTENSION}");
        destinationFilePath = Path.GetFullPath(destinationFilePath);
        if (File.Exists(destinationFilePath))
        {
            File.Delete(destinationFilePath);
        }
        using var fileStream = new FileStream(destinationFilePath, FileMode.Create);
        // With leaveOpen false, disposing the archive at the end of the method also closes the
        // file stream; the archive is disposed before the stream because of the reverse order of
        // the using declarations.
        using var archiveFile = new System.IO.Compression.ZipArchive(fileStream, System.IO.Compression.ZipArchiveMode.Create, false);

        foreach (var binFile in moduleConfiguration.Files)
        {
            // Each listed file goes under lib by file name only, so subfolders in Src are
            // flattened, e.g. "bin/Release/Foo.dll" becomes entry "lib/Foo.dll".
            archiveFile.AddEntry(Path.Combine("lib", Path.GetFileName(binFile.Src)), Path.Combine(moduleConfiguration.DirectoryPath, binFile.Src), log);
        }

        // If ReleaseNotes contains no invalid path characters and names an existing file relative
        // to the module folder, it is replaced by that file's text; otherwise it stays as literal
        // notes. A null value makes the ?. give null, which is not -1, so it is skipped.
        if (moduleConfiguration.ReleaseNotes?.IndexOfAny(Path.GetInvalidPathChars()) == -1 && File.Exists(Path.Combine(moduleConfiguration.DirectoryPath, moduleConfiguration.ReleaseNotes)))
        {
            moduleConfiguration.ReleaseNotes = File.ReadAllText(Path.Combine(moduleConfiguration.DirectoryPath, moduleConfiguration.ReleaseNotes));
        }

        // Each include's files are archived at their destination paths and each file's digest is
        // added to the hash text; one index entry is recorded per include.
        foreach (var include in moduleConfiguration.GetIncludes())
        {
            foreach (var fileEntry in include.GetFileEntries())
            {
                archiveFile.AddEntry(fileEntry.DestinationPath, fileEntry.SourcePath, log);
                hash.Append(LocalHashingHelper.InsecureHashFromFile(fileEntry.SourcePath));
            }

            moduleConfiguration.IndexEntries.Add(include.ToIndexEntry());
        }

        // The final hash is the MD5 of the joined hex digests: the configuration digest followed
        // by one digest per include file, in the order they were visited.
        moduleConfiguration.Hash = LocalHashingHelper.InsecureHash(hash.ToString());

        var contentPath = Path.Combine(moduleConfiguration.DirectoryPath, ModuleConstants.ContentFolder);
        if (Directory.Exists(contentPath))
        {
            log.Warning($"Including resources from the 'content' folder will be made obsolete in later versions of the packager. Please rename the folder to 'resources'.");
            archiveFile.AddAllFilesInDirectory(contentPath, ModuleConstants.ContentFolder, log);
        }

        var resourcesPath = Path.Combine(moduleConfiguration.DirectoryPath, ModuleConstants.ResourcesFolder);
        // Resources go under the "content" entry folder, like the legacy folder; a missing
        // resources folder adds nothing.
        archiveFile.AddAllFilesInDirectory(resourcesPath, ModuleConstants.ContentFolder, log);
        
        // The spec is written last, so it carries the replaced release notes, the index entries
        // and the hash; it is named Id.Version.imodspec.
        archiveFile.AddEntry($"{moduleConfiguration.Id}.{moduleConfiguration.Version}.{ModuleConstants.MODULE_SPEC_FILE_EXTENSION}", Encoding.UTF8.GetBytes(XmlSerializationHelper.Serialize(moduleConfiguration, SerializationOptions.SuppressOutOfBandFileExtraction)), log);
        fileStream.Flush();

        log.Info($"Successfully created module '{destinationFilePath}'.");
    }

    /// <summary>
    /// Warns when a variable appears but its value is blank, then substitutes it; null values
    /// become empty strings, so those placeholders are simply removed.
    /// </summary>
    private static string ReplaceVariables(string input, string configurationValue, string idValue, string outDirValue, ILog log)
    {
        configurationValue ??= string.Empty;
        if (string.IsNullOrWhiteSpace(configurationValue) && Utils.StringHelper.Contains(input, "$configuration$", StringComparison.OrdinalIgnoreCase))
        {
            log.Warning("$configuration$ detected in .imodspec, but no 'configuration' argument passed in for use.");
        }
        
        idValue ??= string.Empty;
        if (string.IsNullOrWhiteSpace(idValue) && Utils.StringHelper.Contains(input, "$id$", StringComparison.OrdinalIgnoreCase))
        {
            log.Warning("$id$ detected in .imodspec, but no 'id' argument passed in for use.");
        }

        outDirValue ??= string.Empty;
        if (string.IsNullOrWhiteSpace(outDirValue) && Utils.StringHelper.Contains(input, "$outDir", StringComparison.OrdinalIgnoreCase))
        {
            log.Warning("$outDir$ detected in .imodspec, but no 'outDir' argument passed in for use.");
        }

        // Replacement is case-insensitive and runs in the order configuration, id, outDir, so a
        // placeholder inside an earlier value is replaced too, e.g. id "$outDir$x" gets the outDir
        // value.
        return input
            .Replace("$configuration$", configurationValue,  StringComparison.OrdinalIgnoreCase)
            .Replace("$id$", idValue,  StringComparison.OrdinalIgnoreCase)
            .Replace("$outDir$".ToLowerInvariant(), outDirValue,  StringComparison.OrdinalIgnoreCase);
    }
}
