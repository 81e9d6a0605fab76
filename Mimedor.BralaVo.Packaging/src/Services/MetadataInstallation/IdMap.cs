/*
 * Builds, for each kind of model item (element, association end, package), a lookup from ids in
 * module installation metadata to ids in the target application designer, so installed metadata
 * can be merged onto items that already exist. The constructor first seeds it from each designer's
 * existing packages, classes and association ends whose external reference is a GUID. It then
 * walks the module metadata, reusing a target id already seeded and minting a fresh lowercase GUID
 * otherwise. Callers resolve ids through TryGetId or GetOrCreateId, and can override a mapping
 * with ReplaceEntry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Packaging.Services.MetadataInstallation
{
    public class IdMap
    {
        /// <summary>
        /// Keyed first by item kind, then by source id, with the target id as the value; the inner
        /// dictionary for a kind is created on its first write.
        /// </summary>
        private readonly IDictionary<IdMapType, IDictionary<string, string>> _entries = new Dictionary<IdMapType, IDictionary<string, string>>();

        public IdMap(
            string applicationId,
            IEnumerable<(string moduleId, MetadataInstallationSetting metadata, ApplicationDesignerPersistable designerContext, PackageModelPersistable[] packages)> items)
        {
            ApplicationId = applicationId;

            // The module id in each tuple is not used; only the metadata, its designer and that
            // designer's packages add entries.
            foreach (var (_, metadata, designerContext, packages) in items)
            {
                // Existing designer items are seeded before the metadata pass below, so that pass
                // finds their external references already mapped and reuses their ids instead of
                // minting new ones.
                foreach (var package in packages)
                {
                    // Only external references that parse as GUIDs become keys, and packages are
                    // recorded under the Element kind; a null or non-GUID reference leaves the
                    // package unmapped, but its classes are still scanned.
                    if (Guid.TryParse(package.ExternalReference, out var _))
                    {
                        AddEntry(IdMapType.Element, package.ExternalReference, package.Id, designerContext);
                    }

                    // Classes must be non-null because AddEntries throws on null, while
                    // associations may be absent.
                    AddEntries(package.Classes, designerContext);
                    if (package.Associations != null)
                    {
                        AddEntries(package.Associations, designerContext);
                    }
                }

                // Blank metadata package ids get no Package entry, but their elements and
                // associations are still mapped.
                foreach (var package in metadata.Package)
                {
                    if (IdIsCompatible(package.Id))
                    {
                        AddPackageEntry(package, packages, designerContext);
                    }

                    AddEntries(package.Elements, designerContext);
                    if (package.Associations != null)
                    {
                        AddEntries(package.Associations, designerContext);
                    }
                }
            }
        }

        public string ApplicationId { get; }

        /// <summary>
        /// Returns a fresh GUID in its hyphenated 36-character form, lowercased.
        /// </summary>
        public static string NewId()
        {
            return Guid.NewGuid().ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Unlike AddEntry, this overwrites an existing mapping for the id instead of keeping the
        /// first one.
        /// </summary>
        public void ReplaceEntry(IdMapType type, string toReplaceId, string newId)
        {
            if (!_entries.TryGetValue(type, out var entry))
            {
                entry = new Dictionary<string, string>();
                _entries.Add(type, entry);
            }

            entry[toReplaceId] = newId;
        }

        /// <summary>
        /// A blank source id yields a new id on each call without storing it, so two calls with a
        /// blank id never agree. Otherwise the first call for an id stores a new target id, and
        /// later calls return that same id.
        /// </summary>
        public string GetOrCreateId(IdMapType type, string fromId)
        {
            if (string.IsNullOrWhiteSpace(fromId))
            {
                return NewId();
            }

            if (!_entries.TryGetValue(type, out var entry))
            {
                entry = new Dictionary<string, string>();
                _entries.Add(type, entry);
            }

            if (!entry.TryGetValue(fromId, out var toId))
            {
                toId = NewId();
                entry.Add(fromId, toId);
            }

            return toId;
        }

        /// <summary>
        /// Returns false with toId null for a blank id, for a kind with no entries yet, or for an
        /// unknown id.
        /// </summary>
        public bool TryGetId(IdMapType type, string fromId, out string toId)
        {
            toId = null;

            return !string.IsNullOrWhiteSpace(fromId) &&
                _entries.TryGetValue(type, out var entry) &&
                entry.TryGetValue(fromId, out toId);
        }

        private void AddEntry(IdMapType type, string fromId, string toId, ApplicationDesignerPersistable designerContext)
        {
            if (!_entries.TryGetValue(type, out var entry))
            {
                entry = new Dictionary<string, string>();
                _entries.Add(type, entry);
            }

            // The first mapping wins: a repeated source id within a kind is logged as a warning
            // naming the designer and then ignored, so designer items seeded earlier take
            // precedence.
            if (entry.ContainsKey(fromId))
            {
                Log.Warning($"Designer \"{designerContext.Name}\" contains more than one {type}s with external reference \"{fromId}\", " +
                    "the first will be chosen as the destination to install/merge module metadata.");
                return;
            }

            entry.Add(fromId, toId);
        }

        private void AddEntries(IEnumerable<ElementPersistable> elements, ApplicationDesignerPersistable designerContext)
        {
            if (elements == null) throw new ArgumentNullException(nameof(elements));

            foreach (var element in elements)
            {
                if (Guid.TryParse(element.ExternalReference, out var _))
                {
                    AddEntry(IdMapType.Element, element.ExternalReference, element.Id, designerContext);
                }

                // Recursion into child elements means a null ChildElements collection at any depth
                // throws ArgumentNullException.
                AddEntries(element.ChildElements, designerContext);
            }
        }

        private void AddEntries(IEnumerable<AssociationPersistable> associations, ApplicationDesignerPersistable designerContext)
        {
            if (associations == null) throw new ArgumentNullException(nameof(associations));

            // Both ends of every association are visited; an association with a missing end fails
            // with NullReferenceException when that end's external reference is read.
            var ends = associations.SelectMany(x => new AssociationEndPersistable[] { x.SourceEnd, x.TargetEnd });
            foreach (var end in ends)
            {
                if (Guid.TryParse(end.ExternalReference, out var _))
                {
                    AddEntry(IdMapType.AssociationEnd, end.ExternalReference, end.Id, designerContext);
                }
            }
        }

        private void AddEntries(IEnumerable<MetadataInstallationElement> elements, ApplicationDesignerPersistable designerContext)
        {
            if (elements == null) throw new ArgumentNullException(nameof(elements));

            foreach (var element in elements)
            {
                // Only non-blank ids that are not yet mapped get a fresh target id, so an element
                // whose id equals an existing designer item's GUID external reference keeps that
                // item's id. Keys here need not be GUIDs.
                if (IdIsCompatible(element.Id) && !TryGetId(IdMapType.Element, element.Id, out _))
                {
                    AddEntry(IdMapType.Element, element.Id, NewId(), designerContext);
                }

                AddEntries(element.ChildElements, designerContext);
            }
        }

        private void AddEntries(IEnumerable<MetadataInstallationAssociation> associations, ApplicationDesignerPersistable designerContext)
        {
            if (associations == null) throw new ArgumentNullException(nameof(associations));

            var ends = associations.SelectMany(x => new MetadataInstallationAssociationEnd[] { x.SourceEnd, x.TargetEnd });
            foreach (var end in ends)
            {
                // As with elements, blank association end ids are skipped and never stored as keys.
                if (IdIsCompatible(end.Id) && !TryGetId(IdMapType.AssociationEnd, end.Id, out _))
                {
                    AddEntry(IdMapType.AssociationEnd, end.Id, NewId(), designerContext);
                }
            }
        }

        private static bool IdIsCompatible(string id)
        {
            return !string.IsNullOrWhiteSpace(id);
        }

        /// <summary>
        /// Picks the target package id in priority order: a designer package whose external
        /// reference equals the metadata package id, then one with a blank external reference and
        /// the same name, else a new id. Example: metadata package "A" named "Domain", with a
        /// designer package named "Domain", id "p1" and no external reference, maps A to p1.
        /// </summary>
        private void AddPackageEntry(MetadataInstallationPackage forPackage, PackageModelPersistable[] packages, ApplicationDesignerPersistable designerContext)
        {
            var existingPackage = packages.FirstOrDefault(x => x.ExternalReference == forPackage.Id);
            if (existingPackage != null)
            {
                AddEntry(IdMapType.Package, forPackage.Id, existingPackage.Id, designerContext);
                return;
            }

            existingPackage = packages.FirstOrDefault(x => string.IsNullOrWhiteSpace(x.ExternalReference) && x.Name == forPackage.Name);
            if (existingPackage != null)
            {
                AddEntry(IdMapType.Package, forPackage.Id, existingPackage.Id, designerContext);
                return;
            }

            AddEntry(IdMapType.Package, forPackage.Id, NewId(), designerContext);
        }
    }
}
