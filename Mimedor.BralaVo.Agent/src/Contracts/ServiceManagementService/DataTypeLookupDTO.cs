/*
 * A data contract of three strings (id, name and folder path), shaped like DTOLookupDTO and
 * EnumTypeLookupDTO. Create assigns the three values unchecked.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ServiceManagementService
{
    [DataContract]
    public class DataTypeLookupDTO
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string FolderPath { get; set; }

        public static DataTypeLookupDTO Create(string id, string name, string folderPath)
        {
            return new DataTypeLookupDTO
            {
                Id = id,
                Name = name,
                FolderPath = folderPath
            };
        }
    }
}
