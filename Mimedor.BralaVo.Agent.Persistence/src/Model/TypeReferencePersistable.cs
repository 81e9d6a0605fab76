/*
 * Describes a reference to a type, with its package, stereotypes and nested generic type
 * parameters, as XML. Create builds a new one with a fresh id, GetActualReferencedPackages gathers
 * package info from the whole tree of nested references, and ReplaceTargetIds rewrites package and
 * type ids from a copy map, descending into the generic parameters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{

    /// <summary>
    /// Serializable reference to a type.
    /// </summary>
    public class TypeReferencePersistable : ITypeReferencePersistable
    {
        /// <summary>
        /// Used to easily and neatly create an instance of this class.
        /// </summary>
        public static TypeReferencePersistable Create(
            string typeId,
            bool isNavigable = true,
            bool isNullable = false,
            bool isCollection = false,
            bool isRequired = false,
            string comment = null,
            string genericTypeId = null,
            string typePackageName = null,
            string typePackageId = null,
            List<StereotypePersistable> stereotypes = null,
            List<TypeReferencePersistable> genericTypeParameters = null)
        {
            // The id is a new GUID in lowercase. Defaults here differ from the property
            // initializers: Create("t") yields IsRequired false, while new
            // TypeReferencePersistable() yields true. Null lists become empty lists.
            return new TypeReferencePersistable()
            {
                Id = System.Guid.NewGuid().ToString().ToLower(),
                TypeId = typeId,
                IsNavigable = isNavigable,
                IsNullable = isNullable,
                IsCollection = isCollection,
                IsRequired = isRequired,
                Comment = comment,
                GenericTypeId = genericTypeId,
                TypePackageName = typePackageName,
                TypePackageId = typePackageId,
                Stereotypes = stereotypes ?? new List<StereotypePersistable>(),
                GenericTypeParameters = genericTypeParameters ?? new List<TypeReferencePersistable>(),
            };
        }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("typeId")]
        public string TypeId { get; set; }

        /// <summary>
        /// Not written to XML, so after loading it stays null unless other code sets it.
        /// </summary>
        [XmlIgnore]
        public string TypeName { get; set; }

        [XmlElement("isNavigable")]
        public bool IsNavigable { get; set; } = true;

        [XmlElement("isNullable")]
        public bool IsNullable { get; set; }

        [XmlElement("isCollection")]
        public bool IsCollection { get; set; }

        [XmlElement("isRequired")]
        public bool IsRequired { get; set; } = true;

        [XmlElement("comment")]
        public string Comment { get; set; }

        [XmlArray("stereotypes")]
        [XmlArrayItem("stereotype")]
        public List<StereotypePersistable> Stereotypes { get; set; } = new List<StereotypePersistable>();

        [XmlElement("genericTypeId")]
        public string GenericTypeId { get; set; }

        [XmlElement("typePackageName")]
        public string TypePackageName { get; set; }

        [XmlElement("typePackageId")]
        public string TypePackageId { get; set; }

        [XmlArray("genericTypeParameters")]
        [XmlArrayItem("genericTypeParameter")]
        public List<TypeReferencePersistable> GenericTypeParameters { get; set; } = new List<TypeReferencePersistable>();

        public override string ToString()
        {
            return "Type Reference: - " + TypeId;
        }

        /// <summary>
        /// Starts with this reference's own package, even when its id and name are null, then adds
        /// the packages of each stereotype and, recursively, of each generic parameter; a null list
        /// adds nothing. Distinct then drops repeats according to ReferencedPackageInfo's equality.
        /// </summary>
        public IReadOnlyCollection<ReferencedPackageInfo> GetActualReferencedPackages()
        {
            return new[]
                {
                        new ReferencedPackageInfo(TypePackageId, TypePackageName)
                    }
                    .Concat(Stereotypes?.SelectMany(x => x.GetActualReferencedPackages()) ?? Enumerable.Empty<ReferencedPackageInfo>())
                    .Concat(GenericTypeParameters?.SelectMany(x => x.GetActualReferencedPackages()) ?? Enumerable.Empty<ReferencedPackageInfo>())
                    .Distinct()
                    .ToArray();
        }

        /// <summary>
        /// Builds a new wrapper over the same Stereotypes list on each access, so edits made
        /// through it change this object.
        /// </summary>
        IStereotypePersistableCollection ITypeReferencePersistable.Stereotypes =>
            new StereotypePersistableCollection(this, Stereotypes);

        IEnumerable<ITypeReferencePersistable> ITypeReferencePersistable.GenericTypeParameters => GenericTypeParameters;

        /// <summary>
        /// Ids with no entry in copyMap stay as they are. A null id is looked up as an empty
        /// string, which keeps a null key out of the dictionary lookup. Generic parameters are
        /// updated recursively; stereotypes are not visited.
        /// </summary>
        public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            if (copyMap.TryGetValue(TypePackageId ?? string.Empty, out var target))
            {
                TypePackageId = target.Id;
            }

            if (copyMap.TryGetValue(TypeId ?? string.Empty, out var targetType))
            {
                TypeId = targetType.Id;
            }

            foreach (var param in GenericTypeParameters)
            {
                param.ReplaceTargetIds(copyMap);
            }
        }
    }
}
