/*
 * Describes one metadata location of an application, with its full and relative paths, an ordering
 * number, an icon and a disabled flag. ApplicationDTO, ApplicationLookupDTO and
 * ApplicationSettingsDTO each hold lists of it.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
{
    [DataContract]
    public class ApplicationMetadataDTO
    {
        public ApplicationMetadataDTO()
        {
            Id = null;
            Name = null;
            FullLocationPath = null;
            RelativeLocation = null;
            Icon = null;
        }

        public static ApplicationMetadataDTO Create(string id, string name, string fullLocationPath, string relativeLocation, int order, IconDTO icon,
            bool isDisabled)
        {
            return new ApplicationMetadataDTO
            {
                Id = id,
                Name = name,
                FullLocationPath = fullLocationPath,
                RelativeLocation = relativeLocation,
                Order = order,
                Icon = icon,
                IsDisabled = isDisabled,
            };
        }

        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string FullLocationPath { get; set; }
        [DataMember]
        public string RelativeLocation { get; set; }
        /// <summary>
        /// Order and IsDisabled are value types that the constructor does not touch. A DTO built
        /// without Create therefore reports order 0 and not disabled until they are set.
        /// </summary>
        [DataMember]
        public int Order { get; set; }
        [DataMember]
        public IconDTO Icon { get; set; }
        [DataMember]
        public bool IsDisabled { get; set; }
    }
}
