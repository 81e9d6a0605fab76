    /*
     * An Id and Name pair naming an element setting, used for the source, target and sync child
     * type lists of a mapping type; Create sets both values.
     */
    using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.Mapping
{
    [DataContract]
    public class MappingElementSettingIdentifierDTO
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Name { get; set; }

        public static MappingElementSettingIdentifierDTO Create(string id, string name)
        {
            var result = new MappingElementSettingIdentifierDTO();
            result.Id = id;
            result.Name = name;
            return result;
        }
    }
}
