/*
 * Data contract pairing a folder path with a unique identifier. Serializers use the parameterless
 * constructor, and Create assigns both strings exactly as given.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.FileWatcherService
{
    [DataContract]
    public class SubscribePackageDTO
    {
        public SubscribePackageDTO()
        {
            this.FolderPath = null;
            this.UniqueIdentifier = null;
        }

        public static SubscribePackageDTO Create(string folderPath, string uniqueIdentifier)
        {
            return new SubscribePackageDTO
            {
                FolderPath = folderPath,
                UniqueIdentifier = uniqueIdentifier
            };
        }

        [DataMember]
        public string FolderPath { get; set; }

        [DataMember]
        public string UniqueIdentifier { get; set; }

    }
}
