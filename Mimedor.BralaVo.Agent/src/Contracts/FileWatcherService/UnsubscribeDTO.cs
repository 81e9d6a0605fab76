/*
 * Data contract holding only a unique identifier; Create sets it, and the parameterless
 * constructor leaves it null.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.FileWatcherService
{
    [DataContract]
    public class UnsubscribeDTO
    {
        public UnsubscribeDTO()
        {
            this.UniqueIdentifier = null;
        }

        public static UnsubscribeDTO Create(string uniqueIdentifier)
        {
            return new UnsubscribeDTO
            {
                UniqueIdentifier = uniqueIdentifier
            };
        }

        [DataMember]
        public string UniqueIdentifier { get; set; }
        
    }
}
