/*
 * Describes an asset repository by name, address and full address, whether it is built in, and a
 * RepositoryContext from the persistence model. IAssetRepositoryService returns lists of it and
 * accepts a list of it for updates.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.Contracts.AssetRepositoryService
{
    [DataContract]
    public class AssetRepositoryDTO
    {
        /// <summary>
        /// FullAddress stays null, IsBuiltIn stays false and Context stays at its type default
        /// unless Create or the setters assign them.
        /// </summary>
        public AssetRepositoryDTO()
        {
            Name = null;
            Address = null;
        }

        public static AssetRepositoryDTO Create(string name, string address, string fullAddress, bool isBuiltIn, RepositoryContext context)
        {
            return new AssetRepositoryDTO
            {
                Name = name,
                Address = address,
                FullAddress  = fullAddress,
                IsBuiltIn  = isBuiltIn,
                Context  = context,
            };
        }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public string FullAddress { get; set; }
        [DataMember]
        public bool IsBuiltIn { get; set; }
        [DataMember]
        public RepositoryContext Context { get; set; }
    }
}
