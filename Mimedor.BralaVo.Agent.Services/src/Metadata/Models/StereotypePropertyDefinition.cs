/*
 * A read-only stereotype property definition built from its persisted model, copying each field
 * once in the constructor. Equality and hashing use Id alone.
 */
using System;
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.Metadata.Models
{

    public class StereotypePropertyDefinition : IStereotypePropertyDefinition
    {
        public StereotypePropertyDefinition(StereotypePropertyDefinitionPersistable model)
        {
            Id = model.Id;
            Comment = model.Comment;
            Hint = model.Hint;
            Name = model.Name;
            // Both casts turn the stored value into the enum type; a numeric cast to an enum does
            // not check that the number names a defined member.
            ControlType = (StereotypePropertyControlType)model.ControlType.Value;
            OptionsSource = (StereotypePropertyOptionsSource)model.OptionsSource.Value;
            DefaultValue = model.DefaultValue;
            Placeholder = model.Placeholder;
            ValueOptions = model.ValueOptions;
            LookupTypes = model.LookupTypes;
            LookupInternalTargetPropertyId = model.LookupInternalTargetPropertyId;
            IsActiveFunction = model.IsActiveFunction;
            IsRequiredFunction = model.IsRequiredFunction;
        }

        public string Id { get; }
        public string Comment { get; }
        public string Hint { get; }
        public string Name { get; }
        public StereotypePropertyControlType ControlType { get; }
        public StereotypePropertyOptionsSource OptionsSource { get; }
        public string Placeholder { get; }
        public string DefaultValue { get; }
        public IList<string> ValueOptions { get; }
        public IList<string> LookupTypes { get; }
        public string LookupInternalTargetPropertyId { get; }
        public string IsActiveFunction { get; }
        public string IsRequiredFunction { get; }

        protected bool Equals(StereotypePropertyDefinition other)
        {
            // Ids are compared with ordinal string equality; a null argument gives false, and two
            // definitions whose Ids are both null are equal.
            return !ReferenceEquals(null, other) && string.Equals(Id, other.Id);
        }

        public bool Equals(IStereotypePropertyDefinition other)
        {
            // Any other implementation of the interface becomes null through "as", so it never
            // equals this class.
            return Equals(other as StereotypePropertyDefinition);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requiring the exact runtime type means a subclass instance never equals a base
            // instance with the same Id.
            if (obj.GetType() != GetType())
                return false;
            return Equals((StereotypePropertyDefinition)obj);
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0, which agrees with Equals treating two null Ids as equal.
            return Id?.GetHashCode() ?? 0;
        }
    }
}
