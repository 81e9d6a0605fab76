/*
 * Configures a type reference as a serializable data contract. It holds a display name and hint, a
 * required flag, a list of TargetTypeDTO entries, a default type id, and three flag pairs for
 * navigable, nullable and collection, each pair made of an Allow value and a Default value. The
 * constructor resets only the three reference-typed properties, since every bool already starts
 * false. Nothing here checks that DefaultTypeId matches an entry in TargetTypes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class TypeReferenceSettingDTO
    {
        public TypeReferenceSettingDTO()
        {
            DisplayName = default;
            Hint = default;
            TargetTypes = default;
        }

        /// <summary>
        /// Seven of its eleven parameters are bools, six of them in a row. A positional call that
        /// swaps two of them still compiles and sets the wrong flags, which named arguments
        /// prevent.
        /// </summary>
        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TypeReferenceSettingDTO Create(string displayName, string hint, bool isRequired, List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetTypeDTO> targetTypes, string defaultTypeId, bool allowIsNavigable, bool allowIsNullable, bool allowIsCollection, bool isNavigableDefault, bool isNullableDefault, bool isCollectionDefault)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TypeReferenceSettingDTO()
            {
                DisplayName = displayName,
                Hint = hint,
                IsRequired = isRequired,
                TargetTypes = targetTypes,
                DefaultTypeId = defaultTypeId,
                AllowIsNavigable = allowIsNavigable,
                AllowIsNullable = allowIsNullable,
                AllowIsCollection = allowIsCollection,
                IsNavigableDefault = isNavigableDefault,
                IsNullableDefault = isNullableDefault,
                IsCollectionDefault = isCollectionDefault,
            };
        }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Hint { get; set; }

        [DataMember]
        public bool IsRequired { get; set; }

        /// <summary>
        /// Stored by reference from Create and null after construction.
        /// </summary>
        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetTypeDTO> TargetTypes { get; set; }

        [DataMember]
        public string DefaultTypeId { get; set; }

        [DataMember]
        public bool AllowIsNavigable { get; set; }

        [DataMember]
        public bool AllowIsNullable { get; set; }

        [DataMember]
        public bool AllowIsCollection { get; set; }

        [DataMember]
        public bool IsNavigableDefault { get; set; }

        [DataMember]
        public bool IsNullableDefault { get; set; }

        [DataMember]
        public bool IsCollectionDefault { get; set; }
    }
}
