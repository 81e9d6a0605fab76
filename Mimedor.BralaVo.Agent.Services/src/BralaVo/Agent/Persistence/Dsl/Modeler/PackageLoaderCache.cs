/*
 * Caches loaded package models and their PackageLoaders so each package is read and wrapped once
 * per cache. Load creates loaders for a designer's non-external package references as roots, then
 * for each root's direct references with that root as requester. PackageLoaders call
 * TryGetLoaderFromReference during lookups, which serves cached loaders by path or package id and
 * can load missing ones through TryGetOrCreateInstance. Package models are keyed by reference
 * identifier and package id, loaders by absolute path and, for module references, also by package
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.Metadata.Models;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler
{
    /// <summary>
    /// One link in a chain of requesting packages; RequestedBy is null at the root, and
    /// PackageLoader walks the chain to detect cycles.
    /// </summary>
    public class PackageReferenceItem
    {
        public PackageReferenceItem(PackageModelPersistable packageModel, PackageReferenceItem requestedBy)
        {
            PackageModel = packageModel;
            RequestedBy = requestedBy;
        }

        public PackageModelPersistable PackageModel { get; }

        public PackageReferenceItem RequestedBy { get; }
    }

    public class PackageLoaderCache
    {
        public static PackageLoaderCache Instance { get; } = new();
        /// <summary>
        /// Keys mix absolute paths and package ids, so one loader can appear under two keys.
        /// </summary>
        private readonly Dictionary<string, PackageLoader> _packageLoaders = new();
        private readonly Dictionary<string, PackageModelPersistable> _packageModels = new();

        public void Load(ApplicationDesignerPersistable designer, IElementApplication application)
        {
            var rootLoaders = new List<PackageLoader>();
            // Every non-external reference must load; the first failure throws with the designer
            // name.
            foreach (var packageReference in designer.PackageReferences.Where(x => !x.IsExternal))
            {
                var loader = TryGetOrCreateInstance(packageReference, application, null);

                if (loader == null)
                {
                    throw new Exception($"Failed to load package model from reference: [{packageReference}]. Requested by designer [{designer.Name}]");
                }

                rootLoaders.Add(loader);
            }

            // Second pass loads each root's direct references with the root as requester, so the
            // circular guard in PackageLoader sees the chain; deeper references are loaded later
            // on demand by lookups.
            foreach (var rootLoader in rootLoaders)
            {
                foreach (var packageReference in rootLoader.PackageModel.References)
                {
                    if (TryGetOrCreateInstance(packageReference, application, new PackageReferenceItem(rootLoader.PackageModel, null)) == null)
                    {
                        throw new Exception($"Failed to load package model from reference: [{packageReference}]. Requested by {rootLoader.PackageModel.Name ?? "Unknown"}");
                    }
                }
            }
        }

        public PackageLoader TryGetOrCreateInstance(PackageReferenceModel reference, IElementApplication application, PackageReferenceItem requestedBy)
        {
            if (!_packageModels.TryGetValue(reference.GetIdentifier(), out var packageModel))
            {
                var timer = System.Diagnostics.Stopwatch.StartNew();
                packageModel = reference.TryLoadPackage(application?.Id);
                // With no application the identifier is marked null before the result is known; a
                // successful load overwrites it below, while a failure leaves null cached so later
                // calls return null without retrying. With an application, a failure caches
                // nothing and the next call tries again.
                if (application == null)
                {
                    _packageModels[reference.GetIdentifier()] = null;
                }

                if (packageModel == null)
                {
                    return null;
                }
                timer.Stop();
                Log.Info($"Loaded package: {packageModel.Name} [{packageModel.Id} - {packageModel.AbsolutePath}] ({timer.ElapsedMilliseconds}ms)");
                _packageModels[reference.GetIdentifier()] = packageModel;
            }

            if (packageModel == null)
            {
                return null;
            }

            return GetOrCreateInstance(reference, packageModel, application, requestedBy);
        }

        private PackageLoader GetOrCreateInstance(
            PackageReferenceModel reference,
            PackageModelPersistable packageModel,
            IElementApplication application,
            PackageReferenceItem requestedBy)
        {
            // Also keys the model by package id, only if that key is not already taken.
            if (!_packageModels.ContainsKey(packageModel.Id))
            {
                _packageModels[packageModel.Id] = packageModel;
            }

            // Loaders are keyed by AbsolutePath, so the application and requester of the first
            // request stay with the loader for every later request.
            if (!_packageLoaders.TryGetValue(packageModel.AbsolutePath, out var loader))
            {
                loader = new PackageLoader(packageModel, application, requestedBy, this);
                _packageLoaders[packageModel.AbsolutePath] = loader;

                // handles the case where a package both is depended on Module as well as being depended
                // on standard so we cache both versions.
                if (reference.Module != null)
                {
                    _packageLoaders[packageModel.Id] = loader;
                }
            }

            return loader;
        }

        /// <summary>
        /// May yield the same loader twice when it is cached under both its path and its package
        /// id.
        /// </summary>
        public IEnumerable<PackageLoader> GetAllLoaded()
        {
            return _packageLoaders.Values;
        }

        /// <summary>
        /// Tries the reference's absolute path, then its package id, which finds loaders cached for
        /// module references; only when both miss and searchCacheOnly is false does it load the
        /// package, with no application.
        /// </summary>
        public PackageLoader TryGetLoaderFromReference(PackageReferenceModel packageReference, PackageReferenceItem requestedBy, bool searchCacheOnly = true)
        {
            if (packageReference.AbsolutePath != null && _packageLoaders.TryGetValue(packageReference.AbsolutePath, out var loader))
            {
                return loader;
            }

            if (_packageLoaders.TryGetValue(packageReference.PackageId, out loader))
            {
                return loader;
            }

            if (!searchCacheOnly)
            {
                return TryGetOrCreateInstance(packageReference, null, requestedBy);
            }

            return null;
        }

        /// <summary>
        /// Disposes each loader before clearing both maps; disposing clears the mapped-end registry
        /// that all loaders share.
        /// </summary>
        public void ClearAllCache()
        {
            foreach (var packageLoader in _packageLoaders.Values)
            {
                packageLoader.Dispose();
            }

            _packageModels.Clear();
            _packageLoaders.Clear();
        }

        /// <summary>
        /// Drops loaders but keeps package models, so later requests rebuild loaders from the
        /// cached models without loading them again.
        /// </summary>
        public void ClearPackageLoaderCache()
        {
            _packageLoaders.Clear();
        }

        /// <summary>
        /// Removes entries keyed by exactly this string from both maps; entries for the same
        /// package stored under another key, such as its package id, remain.
        /// </summary>
        public void ClearPackageCache(string packagePath)
        {
            _packageModels.Remove(packagePath);
            _packageLoaders.Remove(packagePath);
        }

        /// <summary>
        /// Lists each cached loader's package model, one per line.
        /// </summary>
        public override string ToString()
        {
            return $"Package Loader Cache [{_packageLoaders.Count} Package Loaders]\n    {string.Join("\n    ", GetAllLoaded().Select(x => $"- {x.PackageModel}"))}";
        }
    }
}
