/*
 * Describes one designer settings reference by id, name, module and location, plus an IsFound
 * flag. Instances appear as items of DesignerConfigDTO.DesignerReferences.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages
{
    [DataContract]
    public class DesignerSettingsReferenceDTO
    {
        public DesignerSettingsReferenceDTO()
        {
            this.Id = null;
            this.Name = null;
            this.Module = null;
            this.Location = null;
        }

        public static DesignerSettingsReferenceDTO Create(string id, string name, string module, bool isFound, string location)
        {
            return new DesignerSettingsReferenceDTO
            {
                Id = id,
                Name = name,
                Module = module,
                IsFound = isFound,
                Location = location
            };
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Module { get; set; }

        /// <summary>
        /// Defaults to false, so an instance from the parameterless constructor reads false until
        /// it is set.
        /// </summary>
        [DataMember]
        public bool IsFound { get; set; }

        [DataMember]
        public string Location { get; set; }
    }
}
