/*
 * Finds, loads and scans plugin assemblies described by a list of package configurations.
 * LoadAssemblies must run first. It reads names and versions from each folder's .dll and .exe
 * files through their metadata, without loading them, and drops names already present in the
 * AppDomain. It keeps one file per assembly name with the highest version, loads the survivors,
 * then hooks an AssemblyResolve handler built from the AppDomain at that moment. GetExportedTypes
 * then returns concrete public types from the files marked for inspection, and AssemblyModuleMap
 * records which package each loaded assembly came from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using Mimedor.Configuration;
using Mimedor.SoftwareFactory.Modules;
using Mimedor.Utils.Logging;
using Log = Mimedor.Utils.Logging.Log;
namespace Mimedor.SoftwareFactory
{
    public class ManifestLoader
    {
        private readonly List<PluginConfiguration> _pluginConfigurations;
        private readonly List<Assembly> _loadedAssemblies = new();
        /// <summary>
        /// Filled by LoadAssemblies with only the entries flagged IsPluginAssembly;
        /// GetExportedTypes reads nothing else, so before loading it returns an empty list.
        /// </summary>
        private readonly List<AssemblyToScan> _pluginAssemblies = new();
        private readonly Dictionary<Assembly, IMimedorModule> _assemblyModuleMap = new();
        public IReadOnlyDictionary<Assembly, IMimedorModule> AssemblyModuleMap => _assemblyModuleMap;

        public ManifestLoader(List<PluginConfiguration> pluginConfigurations)
        {
            _pluginConfigurations = pluginConfigurations;
        }

        public void LoadAssemblies(TrackedTask task)
        {
            var assembliesToLoad = DetermineLoad(task).ToArray();
            task.StartSubTask("Loading assemblies", subTask =>
            {
                foreach (var assemblyMetadata in assembliesToLoad)
                {
                    subTask.StartSubTask("Loading " + Path.GetFullPath(assemblyMetadata.FileLocation), () =>
                    {
                        // LoadFile loads from the exact path found while scanning, so the
                        // highest-version copy chosen in DetermineLoad is the one used.
                        var assembly = Assembly.LoadFile(assemblyMetadata.FileLocation);
                        _loadedAssemblies.Add(assembly);
                        if (assemblyMetadata.IsPluginAssembly)
                        {
                            _pluginAssemblies.Add(new AssemblyToScan
                            {
                                Assembly = assembly,
                                TypeFilters = assemblyMetadata.TypeFilters
                            });
                        }

                        // Every loaded assembly, plugin or dependency, is tagged with the package
                        // whose folder supplied the chosen file; when a newer copy came from
                        // another package, that package is the one recorded.
                        _assemblyModuleMap.Add(
                            assembly,
                            new MimedorModule(assemblyMetadata.PluginConfiguration.PackageId, assemblyMetadata.PluginConfiguration.PackageVersion));
                    });
                }
            }, assembliesToLoad.Length);

            // Registered only after loading, so the resolver's snapshot of the AppDomain includes
            // every assembly just loaded; each call to LoadAssemblies adds another handler.
            AppDomain.CurrentDomain.AssemblyResolve += new CurrentDomainAssemblyResolver().Resolve;
        }

        public IEnumerable<Type> GetExportedTypes()
        {
            var exportedTypes = new List<Type>();
            foreach (var types in _pluginAssemblies)
            {
                Log.Info($"Scanning Assembly : {types.Assembly.Location}");
                try
                {
                    // Filters are matched against Type.FullName exactly, e.g.
                    // "My.Plugins.Exporter"; an empty filter list takes every non-abstract
                    // exported type.
                    if (types.TypeFilters.Count > 0)
                    {
                        var matchingTypes = types.Assembly.GetExportedTypes()
                            .Where(t => types.TypeFilters.Contains(t.FullName) && !t.IsAbstract);
                        exportedTypes.AddRange(matchingTypes);
                    }
                    else
                    {
                        var matchingTypes = types.Assembly.GetExportedTypes()
                            .Where(t => !t.IsAbstract);
                        exportedTypes.AddRange(matchingTypes);
                    }
                }
                catch (Exception e)
                {
                    // One assembly failing to enumerate its types is logged and skipped, so the
                    // remaining assemblies are still scanned.
                    Log.Failure(new Exception("Exception loading plugins from " + types.Assembly.Location, e));
                }
            }

            return exportedTypes;
        }

        private IEnumerable<AssemblyMetadata> DetermineLoad(TrackedTask task)
        {
            // Keyed by simple assembly name across all configured packages, so a name found in
            // several folders ends up as one entry.
            var assemblyFileNameMap = new Dictionary<string, AssemblyMetadata>();

            task.StartSubTask("Determining assemblies to load", subTask =>
            {
                foreach (var lib in _pluginConfigurations)
                {
                    subTask.StartSubTask("Processing " + Path.GetFullPath(lib.DllFolderPath), subSubTask =>
                    {
                        var dir = new DirectoryInfo(lib.DllFolderPath);
                        // A missing folder is skipped silently rather than failing the whole load.
                        if (!dir.Exists)
                        {
                            return;
                        }

                        var files = subSubTask.StartSubTask(
                            "Scanning folder for DLLs",
                            () => dir.GetFiles("*.dll")
                                .Concat(dir.GetFiles("*.exe"))
                                .ToArray());

                        foreach (var file in files)
                        {
                            subSubTask.StartSubTask("Processing " + Path.GetFullPath(file.FullName), () =>
                            {
                                // Files that are not managed assemblies come back null and are
                                // passed over before any filtering.
                                var assemblyInfo = GetAssemblyInfo(file.FullName);
                                if (assemblyInfo is null) return;
                                // Names already loaded in the AppDomain are never added, so the
                                // running process's copy wins over any plugin copy.
                                if (!IgnoreFile(assemblyInfo, lib))
                                {
                                    var assemblyMetadata = new AssemblyMetadata
                                    {
                                        AssemblyName = assemblyInfo.Name,
                                        Version = assemblyInfo.Version,
                                        FileLocation = file.FullName,
                                        PluginConfiguration = lib
                                    };

                                    if (!assemblyFileNameMap.ContainsKey(assemblyInfo.Name))
                                    {
                                        assemblyFileNameMap.Add(assemblyInfo.Name, assemblyMetadata);
                                    }
                                    else
                                    {
                                        var existing = assemblyFileNameMap[assemblyInfo.Name];
                                        // Highest version wins: with 1.2.0 already kept and 1.3.0
                                        // found, the 1.3.0 file replaces it; an equal version
                                        // keeps the first file found without logging.
                                        if (existing.Version < assemblyMetadata.Version)
                                        {
                                            Log.Info(
                                                $"Loading assembly : {assemblyMetadata.AssemblyName} at version : {assemblyMetadata.Version}. This may affect module : {existing.PluginConfiguration.PackageFullName} as it was built with version {existing.Version}");
                                            // The plugin flag and filters set from the earlier
                                            // package's DllsToInspect are carried to the
                                            // replacement, so inspection is not lost when a newer
                                            // copy takes over.
                                            assemblyMetadata.IsPluginAssembly = existing.IsPluginAssembly;
                                            assemblyMetadata.TypeFilters = existing.TypeFilters;
                                            assemblyFileNameMap[assemblyInfo.Name] = assemblyMetadata;
                                        }
                                        else if (existing.Version > assemblyMetadata.Version)
                                        {
                                            Log.Info(
                                                $"Loaded assembly : {existing.AssemblyName} at version : {existing.Version}. This may affect module : {assemblyMetadata.PluginConfiguration.PackageFullName} as it was built with version {assemblyMetadata.Version}");
                                        }
                                    }
                                }

                                // Matched by file name, e.g. "Plugin.dll", and applied to
                                // whichever entry currently holds this assembly name, which may be
                                // a file from another package.
                                var dllToInspect = lib.DllsToInspect.FirstOrDefault(x => x.DllName == file.Name);
                                if (dllToInspect != null)
                                {
                                    assemblyFileNameMap[assemblyInfo.Name].IsPluginAssembly = true;
                                    assemblyFileNameMap[assemblyInfo.Name].TypeFilters = dllToInspect.TypeFilters;
                                }
                            });
                        }
                    });
                }
            }, _pluginConfigurations.Count);

            return assemblyFileNameMap.Values.ToList();
        }

        private AssemblyInfo GetAssemblyInfo(string fileName)
        {
            try
            {
                // PEReader reads headers and metadata straight from the file, so nothing is loaded
                // into the process just to learn its name and version.
                using var file = File.OpenRead(fileName);
                using var peReader = new PEReader(file);
                var metadataReader = peReader.GetMetadataReader();

                if (metadataReader.IsAssembly)
                {
                    var assemblyDefinition = metadataReader.GetAssemblyDefinition();
                    return new AssemblyInfo(metadataReader.GetString(assemblyDefinition.Name),
                        assemblyDefinition.Version);
                }

                // A PE file whose metadata describes a module rather than an assembly returns null
                // here.
                return null;
            }
            catch (InvalidOperationException)
            {
                // GetMetadataReader throws InvalidOperationException when the image carries no
                // metadata, such as a native DLL, which is treated the same as not being an
                // assembly.
                return null;
            }
        }

        /// <summary>
        /// Candidate file record; IsPluginAssembly and TypeFilters are filled in after creation,
        /// either by the DllsToInspect match or copied from a replaced entry.
        /// </summary>
        private class AssemblyMetadata
        {
            public string FileLocation { get; set; }
            public string AssemblyName { get; set; }
            public PluginConfiguration PluginConfiguration { get; set; }
            public bool IsPluginAssembly { get; set; }
            public List<string> TypeFilters { get; set; }
            public Version Version { get; set; }
        }

        /// <summary>
        /// Returns true whenever an assembly with the same simple name is already loaded, whatever
        /// the versions; the warning is logged only when the loaded copy is older than the one
        /// offered.
        /// </summary>
        private  bool IgnoreFile(AssemblyInfo assemblyDetails, PluginConfiguration pluginConfig)
        {
            var loadedAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyDetails.Name);
            if (loadedAssembly == null)
            {
                return false;
            }

            if (loadedAssembly.GetName().Version < assemblyDetails.Version)
            {
                Log.Warning($"Module : \"{pluginConfig.PackageId}.{pluginConfig.PackageVersion}\" wants to load : {assemblyDetails.Name} version : {assemblyDetails.Version} but version {loadedAssembly.GetName().Version} already loaded by the Software Factory.");
            }

            return true;
        }

        /// <summary>
        /// Pairs a loaded plugin assembly with the type names GetExportedTypes should keep.
        /// </summary>
        private class AssemblyToScan
        {
            public Assembly Assembly { get; set; }
            public List<string> TypeFilters { get; set; }
        }

        /// <summary>
        /// This class resolves assemblies and invokes the Log.Debug.
        /// The problem is that the Log.Debug method may cause exceptions related to assembly resolution, creating an infinite loop.
        /// To prevent infinite recursion, we log exceptions related to assembly resolution only when we are not inside the invoking stack.
        /// </summary>
        private class CurrentDomainAssemblyResolver
        {
            /// <summary>
            /// Per thread, so logging on one thread does not stop another thread's resolution from
            /// logging.
            /// </summary>
            [ThreadStatic]
            private static bool _isLoggingInvokedForResolution;

            private readonly Dictionary<string, Assembly> _assembliesByName;

            public CurrentDomainAssemblyResolver()
            {
                // Snapshot taken once, so assemblies loaded later are not found through this map.
                // When two loaded assemblies share a name, the first returned by GetAssemblies is
                // used.
                _assembliesByName = AppDomain.CurrentDomain
                    .GetAssemblies()
                    .GroupBy(x => x.GetName().Name)
                    .ToDictionary(x => x.Key, x => x.First());
            }

            public Assembly Resolve(object sender, ResolveEventArgs args)
            {
                var dependencyName = args.Name.Split(',')[0];
                if (dependencyName.Contains("XmlSerializers"))
                {
                    // this is the job of the generated serializer this assembly will never be loaded
                    return null;
                }

                // Any loaded assembly with that simple name is returned, even if its version
                // differs from the one requested.
                if (_assembliesByName.TryGetValue(dependencyName, out Assembly returnAssembly))
                {
                    return returnAssembly;
                }

                if (_isLoggingInvokedForResolution)
                {
                    return null;
                }

                // Satellite resource lookups end here without logging, so missing localized
                // resources stay quiet.
                if (dependencyName.EndsWith(".resources"))
                {
                    return null;
                }

                try
                {
                    _isLoggingInvokedForResolution = true;
                    Log.Debug("ManifestLoader : Cant find assembly " + args.Name);
                }
                finally
                {
                    _isLoggingInvokedForResolution = false;
                }

                // Returning null lets the runtime report its usual load failure.
                return null;
            }
        }
    }
    
    public class AssemblyInfo
    {
        public string Name { get; }
        public Version Version { get; }

        public AssemblyInfo(string name, Version version)
        {
            Name = name;
            Version = version;
        }
    }

    public class PluginConfiguration
    {
        public PluginConfiguration(string packageId, string packageVersion, string dllFolderPath,
            List<PluginConfigurationAssembly> dllsToInspect)
        {
            PackageId = packageId;
            PackageVersion = packageVersion;
            DllFolderPath = dllFolderPath;
            DllsToInspect = dllsToInspect;
        }

        public string PackageId { get; set; }
        public string PackageVersion { get; set; }
        public string DllFolderPath { get; set; }

        public List<PluginConfigurationAssembly> DllsToInspect { get; set; }

        /// <summary>
        /// E.g. PackageId "Tools" and version "2.1.0" give "Tools.2.1.0".
        /// </summary>
        public string PackageFullName => PackageId + "." + PackageVersion;
    }

    /// <summary>
    /// Names one file, by file name, whose types should be scanned, with optional full type-name
    /// filters.
    /// </summary>
    public class PluginConfigurationAssembly
    {
        public PluginConfigurationAssembly(string dllName, List<string> typeFilters)
        {
            DllName = dllName;
            TypeFilters = typeFilters;
        }

        public string DllName { get; set; }
        public List<string> TypeFilters { get; set; }
    }
}
