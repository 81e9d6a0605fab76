/*
 * A data contract of three strings (id, name and folder path), shaped like DTOLookupDTO and
 * DataTypeLookupDTO. Create assigns the three values unchecked.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ServiceManagementService
{
    [DataContract]
    public class EnumTypeLookupDTO
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string FolderPath { get; set; }

        public static EnumTypeLookupDTO Create(string id, string name, string folderPath)
        {
            return new EnumTypeLookupDTO
            {
                Id = id,
                Name = name,
                FolderPath = folderPath
            };
        }
    }
}
