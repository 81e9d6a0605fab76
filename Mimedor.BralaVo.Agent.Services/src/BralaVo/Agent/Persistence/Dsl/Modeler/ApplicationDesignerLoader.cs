/*
 * Opens one designer of an application and exposes the packages, elements, associations and
 * stereotype definitions of its non-external package references. The constructor resolves the
 * designer by id or by a metadata location name, checks that its file exists, and loads it into
 * the shared PackageLoaderCache singleton. Each Load method then asks that cache for the
 * per-package loader and streams its contents lazily, so results reflect the cache when
 * enumeration runs, not when the method is called.
 */
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.Metadata.Models;

namespace Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler
{
    public class ApplicationDesignerLoader
    {
        /// <summary>
        /// Built from the persisted id and name and handed to every cache call, so all loaders here
        /// share one application object.
        /// </summary>
        private readonly Mimedor.Metadata.Models.Application _application;
        private readonly Mimedor.BralaVo.Agent.Persistence.Model.Common.ApplicationDesignerPersistable _designer;

        public ApplicationDesignerLoader(ApplicationPersistable application, string designerId)
        {
            _application = new Mimedor.Metadata.Models.Application(application.Id, application.Name);

            // A location name may be passed instead of an id; SingleOrDefault throws if two
            // locations share that name, and with no match the value is used as an id.
            var locationWithMatchingName = application.MetadataLocations.SingleOrDefault(x => x.Name == designerId);
            if (locationWithMatchingName is not null)
            {
                designerId = locationWithMatchingName.Id;
            }

            // Fails both when the application lacks the designer and when its file is missing on
            // disk.
            if (!application.HasDesigner(designerId) ||
                !FileSystem.Exists(application.GetDesignerFile(designerId)))
            {
                throw new System.Exception("Could not find designer with Id: " + designerId);
            }

            _designer = application.GetDesigner(designerId);
            // Loads the designer into the shared cache that the later TryGetOrCreateInstance calls
            // consult.
            PackageLoaderCache.Instance.Load(_designer, _application);
        }

        public IEnumerable<IPackage> LoadPackages()
        {
            foreach (var package in _designer.PackageReferences)
            {
                // External references are skipped here and in every other Load method.
                if (package.IsExternal)
                {
                    continue;
                }
                
                var loader = PackageLoaderCache.Instance.TryGetOrCreateInstance(package, _application, null);
                yield return loader.Package;
            }
        }
        
        public IEnumerable<IElement> LoadElements()
        {
            if (_designer == null)
            {
                yield break;
            }

            // Because this is an iterator, the loader list is built on the first MoveNext, not
            // when LoadElements is called.
            var loaders = _designer.PackageReferences.Where(x => !x.IsExternal)
                .Select(x => PackageLoaderCache.Instance.TryGetOrCreateInstance(x, _application, null)).ToList();

            // The foreach cast throws if the cache returns a loader of another type.
            foreach (PackageLoader loader in loaders)
            {
                foreach (var element in loader.Elements)
                {
                    yield return element;
                }
            }
        }

        public IEnumerable<IAssociation> LoadAssociations()
        {
            if (_designer == null)
            {
                yield break;
            }

            // Same loader lookup as LoadElements, yielding associations per package in reference
            // order.
            var loaders = _designer.PackageReferences.Where(x => !x.IsExternal)
                .Select(x => PackageLoaderCache.Instance.TryGetOrCreateInstance(x, _application, null)).ToList();

            foreach (PackageLoader loader in loaders)
            {
                foreach (var association in loader.Associations)
                {
                    yield return association;
                }
            }
        }

        public IEnumerable<IStereotypeDefinition> LoadStereotypeDefinitions()
        {
            if (_designer == null)
            {
                yield break;
            }

            // Same loader lookup again, yielding stereotype definitions per package in reference
            // order.
            var loaders = _designer.PackageReferences.Where(x => !x.IsExternal)
                .Select(x => PackageLoaderCache.Instance.TryGetOrCreateInstance(x, _application, null)).ToList();

            foreach (PackageLoader loader in loaders)
            {
                foreach (var stereotypeDefinition in loader.StereotypeDefinitions)
                {
                    yield return stereotypeDefinition;
                }
            }
        }
    }
}
