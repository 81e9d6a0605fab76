/*
 * Loads the packages, elements, associations and stereotype definitions of one designer for the
 * applications in a solution, and keeps each kind in its own dictionary keyed by application id.
 * Each per-application getter first checks its cache. If the application lacks the designer, it
 * caches and returns an empty result. Otherwise it creates an ApplicationDesignerLoader, loads the
 * items, sorts them by Name (associations stay unsorted), caches them and logs the elapsed time.
 * The parameterless overloads go through the per-application getters, so they fill the same
 * caches. Dispose clears the PackageLoaderCache singleton, not these dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.Metadata.Models;
using Mimedor.Utils.Logging;
using IStereotypeDefinition = Mimedor.Metadata.Models.IStereotypeDefinition;

namespace Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler
{
    public class ModelLoader : IDisposable
    {
        private readonly ISolutionContext _solutionContext;
        /// <summary>
        /// The designer id is passed to HasDesigner and to every ApplicationDesignerLoader, and it
        /// is fixed for the instance, so one ModelLoader serves one designer.
        /// </summary>
        private readonly string _designerId;
        /// <summary>
        /// Nothing in this class removes entries, so results stay cached for the life of the
        /// instance and later loads are not seen until a new ModelLoader is created.
        /// </summary>
        private readonly IDictionary<string, IEnumerable<IPackage>> _packageCache = new Dictionary<string, IEnumerable<IPackage>>();
        private readonly IDictionary<string, IEnumerable<IElement>> _elementsCache = new Dictionary<string, IEnumerable<IElement>>();
        private readonly IDictionary<string, IEnumerable<IAssociation>> _associationCache = new Dictionary<string, IEnumerable<IAssociation>>();
        private readonly IDictionary<string, IEnumerable<IStereotypeDefinition>> _stereotypeDefinitionsCache = new Dictionary<string, IEnumerable<IStereotypeDefinition>>();

        public ModelLoader(ISolutionContext solutionContext, string metadataIdentifier)
        {
            _solutionContext = solutionContext;
            _designerId = metadataIdentifier;
        }

        public IEnumerable<IPackage> GetPackages(string applicationId)
        {
            // A cache hit returns the same list object that was cached earlier, not a new copy.
            if (_packageCache.ContainsKey(applicationId))
            {
                return _packageCache[applicationId];
            }
            var application = _solutionContext.GetApplication(applicationId);
            // An application without the designer gets an empty cache entry, so later calls return
            // it without checking the application again.
            if (!application.HasDesigner(_designerId))
            {
                _packageCache.Add(application.Id, []);
                return [];
            }
            var watch = new System.Diagnostics.Stopwatch();
            watch.Start();
            var loader = new ApplicationDesignerLoader(application, _designerId);
            // ToList materializes the sorted sequence once, so the cached value is a fixed list
            // and not a query that would call the loader again when enumerated.
            var result = loader.LoadPackages().OrderBy(x => x.Name).ToList();
            // Only non-empty results are cached, so an application that has the designer but no
            // packages is loaded again on every call.
            if (result.Any())
            {
                _packageCache.Add(application.Id, result);
            }
            watch.Stop();
            Log.Debug($"{nameof(ModelLoader)}: Loading and caching packages [{_designerId} - {nameof(IElement)}s] for application [{application.Name}]: {watch.ElapsedMilliseconds}ms");
            return result;
        }

        public IEnumerable<IPackage> GetPackages()
        {
            // For example, if app A has the designer and app B does not, only A's packages are
            // returned, and B gets no cache entry from this call because the filter runs first.
            return _solutionContext.GetApplications().Where(x => x.HasDesigner(_designerId)).SelectMany(x => GetPackages(x.Id)).ToList();
        }

        public IEnumerable<IElement> GetElements(string applicationId)
        {
            if (_elementsCache.ContainsKey(applicationId))
            {
                return _elementsCache[applicationId];
            }
            var application = _solutionContext.GetApplication(applicationId);
            if (!application.HasDesigner(_designerId))
            {
                _elementsCache.Add(application.Id, []);
                return [];
            }
            var watch = new System.Diagnostics.Stopwatch();
            watch.Start();
            var loader = new ApplicationDesignerLoader(application, _designerId);
            var result = loader.LoadElements().OrderBy(x => x.Name).ToList();
            // Unlike packages and stereotype definitions, elements are cached even when the loaded
            // list is empty.
            _elementsCache.Add(application.Id, result);
            watch.Stop();
            Log.Debug($"{nameof(ModelLoader)}: Loading and caching elements [{_designerId} - {nameof(IElement)}s] for application [{application.Name}]: {watch.ElapsedMilliseconds}ms");
            return result;
        }

        public IEnumerable<IElement> GetElements()
        {
            return _solutionContext.GetApplications().Where(x => x.HasDesigner(_designerId)).SelectMany(x => GetElements(x.Id)).ToList();
        }

        public IEnumerable<IAssociation> GetAssociations(string applicationId)
        {
            if (_associationCache.ContainsKey(applicationId))
            {
                return _associationCache[applicationId];
            }
            // The stopwatch is created before the designer check but started only after it, so the
            // log covers only the loading work.
            var watch = new System.Diagnostics.Stopwatch();
            var application = _solutionContext.GetApplication(applicationId);
            if (!application.HasDesigner(_designerId))
            {
                _associationCache.Add(application.Id, []);
                return [];
            }
            watch.Start();
            var loader = new ApplicationDesignerLoader(application, _designerId);
            // No ordering is applied, so associations keep the order in which the loader yields
            // them.
            var result = loader.LoadAssociations().ToList();
            _associationCache.Add(application.Id, result);
            watch.Stop();
            Log.Debug($"{nameof(ModelLoader)}: Loading and caching associations [{_designerId} - {nameof(IAssociation)}s] for application [{application.Name}]: {watch.ElapsedMilliseconds}ms");
            return result;
        }

        public IEnumerable<IAssociation> GetAssociations()
        {
            return _solutionContext.GetApplications().Where(x => x.HasDesigner(_designerId)).SelectMany(x => GetAssociations(x.Id)).ToList();
        }

        public IEnumerable<IStereotypeDefinition> GetStereotypeDefinitions(string applicationId)
        {
            if (_stereotypeDefinitionsCache.ContainsKey(applicationId))
            {
                return _stereotypeDefinitionsCache[applicationId];
            }
            var application = _solutionContext.GetApplication(applicationId);
            if (!application.HasDesigner(_designerId))
            {
                _stereotypeDefinitionsCache.Add(application.Id, []);
                return [];
            }
            var watch = new System.Diagnostics.Stopwatch();
            watch.Start();
            var loader = new ApplicationDesignerLoader(application, _designerId);
            var result = loader.LoadStereotypeDefinitions().OrderBy(x => x.Name).ToList();
            // As with packages, an empty result is not cached and triggers a fresh load on the
            // next call for this application.
            if (result.Any())
            {
                _stereotypeDefinitionsCache.Add(application.Id, result);
            }
            watch.Stop();
            Log.Debug($"{nameof(ModelLoader)}: Loading and caching stereotypes [{_designerId} - {nameof(IStereotypeDefinition)}s] for application [{application.Name}]: {watch.ElapsedMilliseconds}ms");
            return result;
        }

        public IEnumerable<IStereotypeDefinition> GetStereotypeDefinitions()
        {
            // Each application with the designer is routed through the per-application getter, so
            // its entry is cached as a side effect of this aggregate call.
            return _solutionContext.GetApplications().Where(x => x.HasDesigner(_designerId)).SelectMany(x => GetStereotypeDefinitions(x.Id)).ToList();
        }

        public void Dispose()
        {
            // Clears the PackageLoaderCache singleton; the four dictionaries of this instance are
            // left untouched.
            PackageLoaderCache.Instance.ClearAllCache();
        }
    }
}
