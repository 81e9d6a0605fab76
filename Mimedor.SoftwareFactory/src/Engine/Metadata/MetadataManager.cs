/*
 * MetadataManager maps metadata ids and friendly names to metadata providers and hands out one
 * cached designer per application and designer pair. Providers are registered lazily: either all
 * solution providers on the first solution-wide query, or the application's providers when an
 * application query misses. MimedorApplicationDesigner asks the manager for its elements,
 * associations, packages and stereotype definitions once, keeps the lists, and builds type-lookup
 * dictionaries over them on first use. Nothing cached on either side is ever rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.Metadata;
using Mimedor.Metadata.Models;
using Mimedor.SoftwareFactory.Configuration;

#nullable enable

namespace Mimedor.SoftwareFactory.Engine.Metadata
{
    public class MimedorApplicationDesigner : IDesigner
    {
        private readonly MetadataManager _metadata;
        /// <summary>
        /// Built on the first GetElementsOfType call and keyed by both specialization type id and
        /// specialization type name.
        /// </summary>
        private IDictionary<string, List<IElement>> _elementTypeRegistryCache;
        private IDictionary<string, List<IAssociation>> _associationTypeRegistryCache;

        public MimedorApplicationDesigner(MetadataManager metadata, string applicationId, string designerId)
        {
            ApplicationId = applicationId;
            DesignerId = designerId;

            _metadata = metadata;
        }

        public string ApplicationId { get; }

        public string DesignerId { get; }

        private IEnumerable<IElement> _elements;
        /// <summary>
        /// Materialised with ToList on first access, so later metadata changes are not reflected.
        /// </summary>
        public IEnumerable<IElement> Elements => _elements ??= _metadata.GetMetadata<IElement>(DesignerId, ApplicationId).ToList();

        private IEnumerable<IAssociation> _associations;
        public IEnumerable<IAssociation> Associations => _associations ??= _metadata.GetMetadata<IAssociation>(DesignerId, ApplicationId).ToList();

        private IEnumerable<IPackage> _packages;
        public IEnumerable<IPackage> Packages => _packages ??= _metadata.GetMetadata<IPackage>(DesignerId, ApplicationId).ToList();

        private IEnumerable<IStereotypeDefinition> _stereotypeDefinitions;
        public IEnumerable<IStereotypeDefinition> StereotypeDefinitions => _stereotypeDefinitions ??= _metadata.GetMetadata<IStereotypeDefinition>(DesignerId, ApplicationId).ToList();


        public IEnumerable<IElement> GetElementsOfType(string specializationTypeId)
        {
            // Each element is filed under its type id and under its type name; when the two
            // strings are equal, the element appears twice in that one list.
            _elementTypeRegistryCache ??= Elements.SelectMany(e => new[] { (e.SpecializationTypeId, Element: e), (e.SpecializationType, Element: e) })
                .GroupBy(x => x.Item1)
                .ToDictionary(g => g.Key, g => g.Select(x => x.Element).ToList());

            if (!_elementTypeRegistryCache.TryGetValue(specializationTypeId, out var result))
            {
                return Enumerable.Empty<IElement>();
            }

            return result;
        }

        public IEnumerable<IPackage> GetPackagesOfType(string specializationTypeId)
        {
            // Unlike elements and associations, packages are filtered on every call without a
            // cache.
            return Packages.Where(x => x.SpecializationTypeId == specializationTypeId || x.SpecializationType == specializationTypeId);
        }

        public IEnumerable<IAssociation> GetAssociationsOfType(string specializationTypeId)
        {
            // Same two-key registry as for elements, built on the first call.
            _associationTypeRegistryCache ??= Associations.SelectMany(e => new[] { (e.SpecializationTypeId, Association: e), (e.SpecializationType, Association: e) })
                .GroupBy(x => x.Item1)
                .ToDictionary(g => g.Key, g => g.Select(x => x.Association).ToList());

            if (!_associationTypeRegistryCache.TryGetValue(specializationTypeId, out var result))
            {
                return Enumerable.Empty<IAssociation>();
            }

            return result;
        }
    }

    public class MetadataManager : IMetadataManager
    {
        private readonly ISolutionMetadataProvider _solutionMetadataProvider;

        /// <summary>
        /// Maps a provider's name to its id so GetDesigner can accept either form.
        /// </summary>
        private Dictionary<string, string> _metadataFriendlyNameToIdRegistry = new Dictionary<string, string>();
        private Dictionary<string, IMetadataProvider> _metadataRegistry = new Dictionary<string, IMetadataProvider>();
        private Dictionary<string, IDesigner> _designerRegistry = new Dictionary<string, IDesigner>();
        /// <summary>
        /// Once set, application queries read only the registry and no longer load application
        /// providers.
        /// </summary>
        private bool _solutionFullyLoaded;


        public MetadataManager(ISolutionMetadataProvider solutionMetadataProvider)
        {
            _solutionMetadataProvider = solutionMetadataProvider;
        }

        [Obsolete("See interface")]
        public IEnumerable<TMetaModel> GetMetadata<TMetaModel>(MetadataIdentifier metadataId)
        {
            return GetSolutionMetadata<TMetaModel>(metadataId);
        }

        public IEnumerable<TMetaModel> GetSolutionMetadata<TMetaModel>(MetadataIdentifier metadataId)
        {
            if (!_solutionFullyLoaded)
            {
                var metadataProviders = _solutionMetadataProvider.GetSolutionMetadataProviders();
                // The registry is replaced, dropping providers registered before this call; the
                // friendly-name map is kept.
                _metadataRegistry = new Dictionary<string, IMetadataProvider>(metadataProviders.Count);
                foreach (var provider in metadataProviders)
                {
                    Register(provider);
                }

                _solutionFullyLoaded = true;
            }

            if (!_metadataRegistry.TryGetValue(metadataId, out var result))
            {
                return Array.Empty<TMetaModel>();
            }

            return result.GetMetadata<TMetaModel>();
        }

        public IEnumerable<TMetaModel> GetMetadata<TMetaModel>(MetadataIdentifier metadataId, string applicationId)
        {
            if (_solutionFullyLoaded)
            {
                if (!_metadataRegistry.TryGetValue(metadataId, out var result))
                {
                    return Array.Empty<TMetaModel>();
                }

                return result.GetMetadata<TMetaModel>(applicationId);
            }
            else
            {
                // A miss loads every provider for this application and then tries again; if the id
                // is still absent, an empty array is returned.
                if (!_metadataRegistry.TryGetValue(metadataId, out var result))
                {
                    foreach (var provider in _solutionMetadataProvider.GetApplicationMetadataProviders(applicationId))
                    {
                        Register(provider);
                    }

                    if (!_metadataRegistry.TryGetValue(metadataId, out result))
                    {
                        return Array.Empty<TMetaModel>();
                    }
                }

                return result.GetMetadata<TMetaModel>(applicationId);
            }
        }

        public IDesigner GetDesigner(string applicationId, string designerId)
        {
            // A friendly name is turned into its id; an unknown value passes through unchanged.
            designerId = _metadataFriendlyNameToIdRegistry.GetValueOrDefault(designerId, designerId);
            // For example, application "A1" with designer "D1" is cached under "A1|D1", so
            // repeated calls return the same designer and its cached lists.
            var registryKey = $"{applicationId}|{designerId}";
            if (!_designerRegistry.TryGetValue(registryKey, out var result))
            {
                result = new MimedorApplicationDesigner(metadata: this, applicationId: applicationId, designerId: designerId);
                _designerRegistry.Add(registryKey, result);
            }

            return result;
        }

        public void Register(IMetadataProvider metadataProvider)
        {
            ArgumentNullException.ThrowIfNull(metadataProvider, nameof(metadataProvider));
            // TryAdd keeps the first provider under each key, and each provider is reachable by
            // both its id and its name.
            _metadataRegistry.TryAdd(metadataProvider.MetadataId, metadataProvider);
            _metadataRegistry.TryAdd(metadataProvider.MetadataName, metadataProvider);
            _metadataFriendlyNameToIdRegistry.TryAdd(metadataProvider.MetadataName, metadataProvider.MetadataId);
        }
    }
}
