/*
 * Turns one persisted package model into in-memory metadata and resolves ids against it and the
 * packages it references. The constructor copies the model's stereotype definitions, classes and
 * associations into private maps and rejects circular request chains. Load, called explicitly or
 * lazily by the first query through EnsureLoaded, builds stereotype definitions, then elements and
 * associations, then links parents. Lookups search the local registries first and, when allowed,
 * ask PackageLoaderCache for loaders of referenced packages, searching those only locally or, for
 * associations, recursively with a visited set. A static registry of mapped ends is shared by all
 * loaders and emptied by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.Metadata.Models;
using Mimedor.Exceptions;

namespace Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler
{
    public sealed class PackageLoader : ICommonPersistenceDataProvider, IDisposable
    {
        /// <summary>
        /// Static, so every PackageLoader reads and writes this same map of element id to mapped
        /// ends; entries accumulate across loaders until any loader's Dispose clears it.
        /// </summary>
        private static readonly Dictionary<string, List<IElementToElementMappedEnd>> _mappedEndRegistry =
            new Dictionary<string, List<IElementToElementMappedEnd>>();

        /// <summary>
        /// The chain that asked for this package, or null when this is a root package; it also
        /// becomes the tail of each PackageReferenceItem this loader builds when it asks the cache
        /// for referenced packages.
        /// </summary>
        private readonly PackageReferenceItem _requestedBy;

        /// <summary>
        /// Raw persisted models keyed by id, filled in the constructor and turned into metadata
        /// objects only when Load runs.
        /// </summary>
        private readonly Dictionary<string, StereotypeDefinitionPersistable> _stereotypesDefinitionModels = new();
        private readonly Dictionary<string, ElementPersistable> _elementModels = new();
        private readonly List<AssociationPersistable> _associationModels = new();

        /// <summary>
        /// Built metadata objects keyed by id. In this class only RegisterElement adds to the
        /// element registry, while associations and both ends of each association are added in
        /// LoadElements.
        /// </summary>
        private readonly IDictionary<string, Element> _elementsRegistry = new Dictionary<string, Element>();
        private readonly IDictionary<string, Association> _associationsRegistry = new Dictionary<string, Association>();
        private readonly IDictionary<string, IAssociationEnd> _associationEndRegistry = new Dictionary<string, IAssociationEnd>();

        private readonly PackageLoaderCache _packageLoaderCache;
        /// <summary>
        /// Stays null until LoadStereotypeDefinitions assigns it, so it must only be read after
        /// EnsureLoaded.
        /// </summary>
        private IDictionary<string, StereotypeDefinition> _stereotypeDefinitions;
        private bool _isLoaded;

        /// <summary>
        /// Every failure here, including the circular reference FriendlyException and a duplicate
        /// id rejected by ToDictionary, is rethrown wrapped in a plain Exception naming the
        /// package.
        /// </summary>
        internal PackageLoader(PackageModelPersistable package, IElementApplication application, PackageReferenceItem requestedBy, PackageLoaderCache packageLoaderCache)
        {
            try
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                // Runs before any field is set, so a circular chain fails without building the
                // Package or filling the model maps.
                GuardAgainstCircularReference(package, requestedBy);
                PackageModel = package;
                Application = application;
                Package = new Metadata.Models.Package(PackageModel, this);
                _requestedBy = requestedBy;
                _packageLoaderCache = packageLoaderCache;
                Helpers.AddRange(_stereotypesDefinitionModels, package.StereotypeDefinitions.ToDictionary(x => x.Id));
                Helpers.AddRange(_elementModels, package.Classes.ToDictionary(x => x.Id));
                _associationModels.AddRange(package.Associations);
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to load Package [{package}]", ex);
            }
        }

        /// <summary>
        /// Single use: a second call throws.
        /// </summary>
        public void Load()
        {
            if (_isLoaded)
            {
                throw new Exception($"Load for {Package.Name} has already been called.");
            }
            // Set before loading starts because LoadElements calls TryLookupElement, which calls
            // EnsureLoaded; with the flag still false that would re-enter Load.
            _isLoaded = true;

            // Stereotype definitions are built first so that _stereotypeDefinitions is not null if
            // a stereotype lookup happens while elements and associations are being built.
            LoadStereotypeDefinitions();
            LoadElements();
        }

        public IElementApplication Application { get; }

        public IPackage Package { get; }

        public PackageModelPersistable PackageModel { get; }

        /// <summary>
        /// Reading this, Associations or StereotypeDefinitions triggers Load on first use.
        /// </summary>
        public IEnumerable<IElement> Elements
        {
            get
            {
                EnsureLoaded();
                return _elementsRegistry.Values;
            }
        }

        public IEnumerable<IAssociation> Associations 
        {
            get
            {
                EnsureLoaded();
                return _associationsRegistry.Values;
            }
        }

        /// <summary>
        /// True only for loaders created without a requester, which PackageLoaderCache.Load does
        /// for the designer's own package references; the lookups use it to decide whether uncached
        /// referenced packages may be loaded.
        /// </summary>
        public bool IsRootPackage()
        {
            return _requestedBy == null;
        }

        public IEnumerable<IStereotypeDefinition> StereotypeDefinitions
        {
            get
            {
                EnsureLoaded();
                return _stereotypeDefinitions.Values;
            }
        }

        public IStereotypeDefinition LookupStereotypeDefinition(string definitionId)
        {
            if (TryLookupStereotypeDefinition(definitionId, out var definition))
            {
                return definition;
            }

            throw new Exception($"Could not find Stereotype Definition: {definitionId}.");
        }

        public bool TryLookupStereotypeDefinition(string definitionId, out IStereotypeDefinition definition)
        {
            return TryLookupStereotypeDefinition(definitionId, out definition, inspectReferences: true);
        }

        /// <summary>
        /// Searches in three stages and stops at the first hit: this package's definitions, then
        /// each directly referenced package's own definitions, then the definitions of packages
        /// that those referenced packages reference as modules. For example, if A references B and
        /// B references module C, a lookup from A finds a definition in C but not one in a
        /// non-module package referenced by B. Referenced loaders are asked with inspectReferences
        /// false, so no stage recurses further.
        /// </summary>
        private bool TryLookupStereotypeDefinition(string definitionId, out IStereotypeDefinition definition, bool inspectReferences)
        {
            EnsureLoaded();
            definition = null;
            if (_stereotypeDefinitions.ContainsKey(definitionId))
            {
                definition = _stereotypeDefinitions[definitionId];
                return true;
            }

            if (!inspectReferences)
            {
                return false;
            }

            var missingPackageRefs = new List<PackageReferenceModel>();
            foreach (var packageReference in PackageModel.References)
            {
                // searchCacheOnly is false, so a referenced package that is not yet cached is
                // loaded and cached here, with no application.
                var loader = _packageLoaderCache.TryGetLoaderFromReference(packageReference, new PackageReferenceItem(PackageModel, _requestedBy), false);
                if (loader == null)
                {
                    missingPackageRefs.Add(packageReference);
                    continue;
                }

                if (loader.TryLookupStereotypeDefinition(definitionId, out definition, false))
                {
                    return true;
                }
            }

            // Second pass over the same references; it only runs after none of the direct
            // references held the definition.
            foreach (var packageReference in PackageModel.References)
            {
                var packageLoader = _packageLoaderCache.TryGetLoaderFromReference(packageReference, new PackageReferenceItem(PackageModel, _requestedBy), false);

                if (packageLoader == null)
                {
                    continue;
                }

                // Only references of the referenced package that carry a Module are followed, and
                // each request chain names the referenced package as requester.
                foreach (var moduleOfPackageReference in packageLoader.PackageModel.References.Where(x => x.Module != null))
                {
                    if (_packageLoaderCache
                            .TryGetLoaderFromReference(moduleOfPackageReference, new PackageReferenceItem(packageLoader.PackageModel, _requestedBy), false)
                            ?.TryLookupStereotypeDefinition(definitionId, out definition, false) == true)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Dictionary.Add throws if an element with the same id was already registered.
        /// </summary>
        public void RegisterElement(Element element)
        {
            _elementsRegistry.Add(element.Id, element);
        }

        /// <summary>
        /// Lookup any <see cref="ICanBeReferencedType"/> used within this <see cref="Element"/>. This <see cref="ICanBeReferencedType"/> can exist in another <see cref="PackageModel"/>.
        /// </summary>
        public ICanBeReferencedType LookupType(string typeId)
        {
            if (typeId == null)
            {
                throw new ArgumentException($"Unable to lookup element: {nameof(typeId)} is null.", nameof(typeId));
            }

            var result = TryLookupType(typeId, true);
            if (result != null)
            {
                return result;
            }

            throw new ArgumentException($"Failed to lookup type: Could not find type where id=[{typeId}].", nameof(typeId));
        }

        /// <summary>
        /// Try to lookup any <see cref="ICanBeReferencedType"/> used within this <see cref="Element"/>. This <see cref="ICanBeReferencedType"/> can exist in another <see cref="PackageModel"/>.
        /// </summary>
        /// <returns>The type when found, otherwise null</returns>
        public ICanBeReferencedType TryLookupType(string typeId, bool inspectReferences = true)
        {
            // Returns null for a null id instead of throwing, unlike LookupType.
            if (typeId == null)
            {
                return null;
            }

            // The package itself counts as a referenced type; this check runs before EnsureLoaded,
            // so asking for the package id never triggers Load.
            if (Package.Id == typeId)
            {
                return Package;
            }

            EnsureLoaded();
            if (_elementsRegistry.ContainsKey(typeId))
            {
                return _elementsRegistry[typeId];
            }

            if (_associationEndRegistry.ContainsKey(typeId))
            {
                return _associationEndRegistry[typeId];
            }

            if (!inspectReferences)
            {
                return null;
            }

            // Only one hop: each referenced loader is asked with inspectReferences false, so types
            // in packages referenced by a referenced package are not found. searchCacheOnly false
            // lets this load an uncached package.
            foreach (var packageReference in PackageModel.References)
            {
                var loader = _packageLoaderCache.TryGetLoaderFromReference(packageReference, new PackageReferenceItem(PackageModel, _requestedBy), searchCacheOnly: false);
                if (loader == null)
                {
                    continue;
                }

                var result = loader.TryLookupType(typeId, false);
                if (result == null)
                {
                    continue;
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Lookup any <see cref="Element"/> used within this <see cref="Element"/>. This <see cref="Element"/> can exist in another <see cref="PackageModel"/>.
        /// </summary>
        public IElement LookupElement(string elementId)
        {
            if (elementId == null)
            {
                throw new ArgumentException($"Unable to lookup element: {nameof(elementId)} is null.", nameof(elementId));
            }

            var result = TryLookupElement(elementId, true);
            if (result != null)
            {
                return result;
            }

            // The message lists every loader in the cache through the cache's ToString.
            throw new ArgumentException($"Failed to lookup element: Could not find element where id=[{elementId}]. Searched the following packages:\n{_packageLoaderCache}",
                nameof(elementId));
        }

        /// <summary>
        /// Try to lookup any <see cref="Element"/> used within this <see cref="Element"/>. This <see cref="Element"/> can exist in another <see cref="PackageModel"/>.
        /// </summary>
        /// <returns>The element when found, otherwise null</returns>
        public IElement TryLookupElement(string elementId, bool inspectReferences = true)
        {
            if (elementId == null)
            {
                return null;
            }

            EnsureLoaded();
            if (_elementsRegistry.ContainsKey(elementId))
            {
                return _elementsRegistry[elementId];
            }

            // Association ends count as elements here, so an association end id returns the end.
            if (_associationEndRegistry.ContainsKey(elementId))
            {
                return _associationEndRegistry[elementId];
            }

            if (!inspectReferences)
            {
                return null;
            }

            var missingPackageRefs = new List<PackageReferenceModel>();
            foreach (var packageReference in PackageModel.References)
            {
                // A root package may load any uncached referenced package, but a non-root package
                // only loads referenced packages that carry a Module; other references must
                // already be cached or they are skipped.
                var loader = _packageLoaderCache.TryGetLoaderFromReference(packageReference, new PackageReferenceItem(PackageModel, _requestedBy), (!IsRootPackage() && packageReference.Module == null));
                if (loader == null)
                {
                    missingPackageRefs.Add(packageReference);
                    continue;
                }

                // Referenced packages are searched only locally, one hop from this package.
                var result = loader.TryLookupElement(elementId, false);
                if (result == null)
                {
                    continue;
                }

                return result;
            }

            return null;
        }

        public IAssociation LookupAssociation(string associationId, bool inspectReferences = true)
        {
            var result = TryLookupAssociation(associationId, true);
            if (result != null)
            {
                return result;
            }

            throw new ArgumentException($"Failed to lookup element: Could not find element where id=[{associationId}].", nameof(associationId));
        }

        public IAssociation TryLookupAssociation(string associationId, bool inspectReferences = true)
        {
            // Starts the visited set with this loader so a reference back to it is not searched
            // again.
            return TryLookupAssociation(associationId, inspectReferences, new HashSet<PackageLoader> { this });
        }

        private IAssociation TryLookupAssociation(string associationId, bool inspectReferences, HashSet<PackageLoader> visited)
        {
            if (associationId == null)
            {
                return null;
            }

            EnsureLoaded();
            if (_associationsRegistry.ContainsKey(associationId))
            {
                return _associationsRegistry[associationId];
            }

            if (!inspectReferences)
            {
                return null;
            }

            // Passed as searchCacheOnly: a non-root package only finds referenced packages already
            // in the cache, while a root package may load them.
            var useCache = !IsRootPackage();
            var missingPackageRefs = new List<PackageReferenceModel>();
            foreach (var packageReference in PackageModel.References)
            {
                var loader = _packageLoaderCache.TryGetLoaderFromReference(packageReference, new PackageReferenceItem(this.PackageModel, _requestedBy), useCache);
                if (loader == null)
                {
                    missingPackageRefs.Add(packageReference);
                    continue;
                }

                // Called with inspectReferences true, so the search continues through that
                // package's own references, unlike the element and type lookups. Packages already
                // searched in this lookup are skipped.
                if (!visited.Add(loader))
                {
                    continue;
                }

                var result = loader.TryLookupAssociation(associationId, true, visited);
                if (result == null)
                {
                    continue;
                }

                return result;
            }

            return null;
        }

        public override string ToString()
        {
            return Package.ToString();
        }

        /// <summary>
        /// The query members call this, so Load runs on the first query if it was not called
        /// explicitly.
        /// </summary>
        private void EnsureLoaded()
        {
            if (!_isLoaded)
            {
                Load();
            }
        }

        /// <summary>
        /// Builds elements, then associations, then sets parent links, so every local element and
        /// association end exists before any parent is resolved.
        /// </summary>
        private IDictionary<string, Element> LoadElements()
        {
            var elementsRepository = new Dictionary<string, Element>();
            foreach (var classModel in _elementModels.Values)
            {
                try
                {
                    var element = new Element(classModel, this);
                    elementsRepository.Add(element.Id, element);
                }
                catch (ElementException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new Exception($"Failed to process element [{classModel.Name}] in Metadata for package [{PackageModel}] in application {Application}", ex);
                }
            }

            foreach (var associationModel in _associationModels)
            {
                try
                {
                    // The association and both its ends go in with Dictionary.Add, so a repeated
                    // association or end id throws and is wrapped below.
                    var association = new Association(associationModel, this);
                    _associationsRegistry.Add(association.Id, association);
                    _associationEndRegistry.Add(association.SourceEnd.Id, association.SourceEnd);
                    _associationEndRegistry.Add(association.TargetEnd.Id, association.TargetEnd);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Failed to process association [{associationModel}] in Domain Metadata for application [{PackageModel.Name}]", ex);
                }
            }

            // Iterates the local elements just built, not the registry.
            foreach (var element in elementsRepository.Values)
            {
                if (element.ParentId == null)
                {
                    continue;
                }

                // Parents are resolved only within this package; an element whose parent lives in
                // another package, or is not found, gets no ParentElement.
                var parentElement = TryLookupElement(element.ParentId, false);

                if (parentElement == null)
                {
                    continue;
                }

                element.ParentElement = parentElement;
            }

            foreach (var associationEnd in _associationEndRegistry.Values)
            {
                if (associationEnd.ParentId == null)
                {
                    continue;
                }

                // Unlike elements, association end parents are looked up through references too,
                // so an end may be attached to an element in another package.
                var parentElement = TryLookupElement(associationEnd.ParentId);

                if (parentElement == null)
                {
                    continue;
                }

                ((AssociationEnd)associationEnd).ParentElement = parentElement;
            }

            return elementsRepository;
        }

        /// <summary>
        /// Returns the element for the id from the given map and throws ArgumentException naming
        /// the id when it is absent.
        /// </summary>
        private static Element GetElementById(IDictionary<string, Element> classes, string classId)
        {
            if (classes.TryGetValue(classId, out var element))
            {
                return element;
            }

            throw new ArgumentException($"Could not find class for id [{classId}].", nameof(classId));
        }

        /// <summary>
        /// Gets all the available <see cref="StereotypeDefinition"/>.
        /// </summary>
        private void LoadStereotypeDefinitions()
        {
            // Built into a new map and assigned at the end, so _stereotypeDefinitions is set only
            // after every definition was built; a duplicate id throws from Add and is reported
            // with the package.
            var models = new Dictionary<string, StereotypeDefinition>();
            foreach (var definitionModel in _stereotypesDefinitionModels.Values)
            {
                try
                {
                    var definition = new StereotypeDefinition(definitionModel, this);
                    models.Add(definition.Id, definition);
                }
                catch (Exception)
                {
                    throw new Exception($"Failed to create {nameof(StereotypeDefinition)} in package {PackageModel}");
                }
            }
            _stereotypeDefinitions = models;
        }

        /// <summary>
        /// Walks the requester chain upward from the immediate requester and flags a cycle when any
        /// requester has the same AbsolutePath as the package being loaded. For example, loading A
        /// requested by B, which was requested by A, records B then A, stops at A, and throws a
        /// FriendlyException whose message lists A, then B, then A, each with its path, every line
        /// but the last ending with which is referenced by.
        /// </summary>
        private static void GuardAgainstCircularReference(PackageModelPersistable packageModel, PackageReferenceItem requestedBy)
        {
            var chain = new List<PackageReferenceItem>();
            var isCircularReference = false;
            while (requestedBy != null)
            {
                chain.Add(requestedBy);
                // Comparison is by AbsolutePath, not by id.
                if (requestedBy.PackageModel.AbsolutePath == packageModel.AbsolutePath)
                {
                    isCircularReference = true;
                    break;
                }
                requestedBy = requestedBy.RequestedBy;
            }

            if (!isCircularReference)
            {
                return;
            }

            var builder = new StringBuilder();
            builder.AppendLine($"Circular package reference detected:");
            builder.AppendLine($"{"    "}[{packageModel.Name}] ({packageModel.AbsolutePath}) is referenced by");
            for (var index = 0; index < chain.Count; index++)
            {
                var isLast = index == chain.Count - 1;
                var name = chain[index].PackageModel.Name;
                var location = chain[index].PackageModel.AbsolutePath;
                if (isLast)
                {
                    builder.Append($"{"    "}[{name}] ({location})");
                }
                else
                {
                    builder.AppendLine($"{"    "}[{name}] ({location}) which is referenced by");
                }
            }

            throw new FriendlyException(builder.ToString());
        }

        /// <summary>
        /// Appends to the list for the element id, creating it on first use; the same end can be
        /// added twice.
        /// </summary>
        internal void RegisterMappedElement(string elementId, IElementToElementMappedEnd elementToElementMappedEnd)
        {
            if (!_mappedEndRegistry.ContainsKey(elementId))
            {
                _mappedEndRegistry.Add(elementId, new List<IElementToElementMappedEnd>());
            }

            _mappedEndRegistry[elementId].Add(elementToElementMappedEnd);
        }

        /// <summary>
        /// Returns the stored list itself when present, so later registrations show up in it;
        /// otherwise a new empty list.
        /// </summary>
        internal IEnumerable<IElementToElementMappedEnd> GetAdvancedMappedEndsForElement(string elementId)
        {
            if (_mappedEndRegistry.TryGetValue(elementId, out var mappedEnds))
            {
                return mappedEnds;
            }

            return new List<IElementToElementMappedEnd>();
        }

        /// <summary>
        /// Clears the static registry, which empties mapped ends for every loader, not only this
        /// one.
        /// </summary>
        public void Dispose()
        {
            _mappedEndRegistry.Clear();
        }
    }
}
