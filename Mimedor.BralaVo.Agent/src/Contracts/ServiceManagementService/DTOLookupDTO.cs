/*
 * A data contract of three strings (id, name and folder path), built in one call by Create without
 * checks. DataTypeLookupDTO and EnumTypeLookupDTO have exactly the same shape.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ServiceManagementService
{
    [DataContract]
    public class DTOLookupDTO
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string FolderPath { get; set; }

        public static DTOLookupDTO Create(string id, string name, string folderPath)
        {
            return new DTOLookupDTO
            {
                Id = id,
                Name = name,
                FolderPath = folderPath
            };
        }
    }
}
