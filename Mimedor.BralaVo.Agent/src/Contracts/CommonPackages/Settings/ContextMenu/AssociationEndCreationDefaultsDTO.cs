    /*
     * Three flags describing one association end at creation time: navigable, nullable and
     * collection. For example, Create(true, false, true) yields a navigable, non-nullable
     * collection end.
     */
    using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ContextMenu
{
    [DataContract]
    public class AssociationEndCreationDefaultsDTO
    {
        [DataMember]
        public bool IsNavigable { get; set; }
        [DataMember]
        public bool IsNullable { get; set; }
        [DataMember]
        public bool IsCollection { get; set; }

        /// <summary>
        /// All three arguments are bool, so the compiler cannot catch a mix-up in their order.
        /// </summary>
        public static AssociationEndCreationDefaultsDTO Create(bool isNavigable, bool isNullable, bool isCollection)
        {
            var result = new AssociationEndCreationDefaultsDTO();
            result.IsNavigable = isNavigable;
            result.IsNullable = isNullable;
            result.IsCollection = isCollection;
            return result;
        }
    }
}
