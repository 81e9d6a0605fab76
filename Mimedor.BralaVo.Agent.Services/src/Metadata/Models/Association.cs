/*
 * Builds an association from its persisted form by wrapping both persisted ends in AssociationEnd
 * objects that point back to this association, then copies the id, specialization and comment.
 * Identity rests on Id alone: Equals and GetHashCode look at nothing else, so two instances with
 * the same Id count as the same association in sets, dictionaries and Distinct.
 */
using System;
using Mimedor.BralaVo.Agent.Persistence.Dsl;
using Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.Metadata.Models
{
    public class Association : IAssociation
    {
        public Association(AssociationPersistable model, PackageLoader loader)
        {
            // Any failure is rethrown wrapped with this association's text, and ToString uses
            // null-conditional access so it can still format a half-built instance.
            try
            {
                // Both ends are built before any property is assigned, so if either constructor
                // throws, the error message shows empty ends and no Id.
                var sourceEnd = new AssociationEnd(model.SourceEnd, loader) { Association = this };
                var targetEnd = new AssociationEnd(model.TargetEnd, loader) { Association = this };
                Id = model.Id;
                SourceEnd = sourceEnd;
                TargetEnd = targetEnd;
                SpecializationType = model.AssociationType;
                SpecializationTypeId = model.AssociationTypeId;
                Comment = model.Comment;
            }
            catch (Exception e)
            {
                throw new Exception($"Failed to create association [{this}]", e);
            }
        }

        public string Id { get; set; }

        public IAssociationEnd SourceEnd { get; set; }

        public IAssociationEnd TargetEnd { get; set; }

        public string SpecializationType { get; set; }

        public string SpecializationTypeId { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// True when both ends are typed by the same element, judged by that element's Equals; for
        /// example, a relation from a class back to itself.
        /// </summary>
        public bool IsSelfReference()
        {
            return SourceEnd.TypeReference.Element.Equals(TargetEnd.TypeReference.Element);
        }

        protected bool Equals(Association other)
        {
            return string.Equals(Id, other.Id);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((Association)obj);
        }

        /// <summary>
        /// Matches Equals: two null Ids compare equal, and both hash to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (Id == null) return 0;
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            // Each end shows its own name when it has one, and otherwise falls back to the name of
            // the element it is typed by.
            return
                $"[{SourceEnd?.Name ?? SourceEnd?.TypeReference.Element?.Name} ({SourceEnd?.TypeReference.Element?.Id}) -> {TargetEnd?.Name ?? TargetEnd?.TypeReference.Element?.Name} ({TargetEnd?.TypeReference.Element?.Id}) - {Id}] ({SpecializationType})";
        }
    }
}
