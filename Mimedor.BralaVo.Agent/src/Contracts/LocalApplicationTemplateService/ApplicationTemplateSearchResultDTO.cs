/*
 * Data contract for one search result: identifier, version, name, short description, an IconDTO
 * and an ApplicationTemplateDefaultsDTO. Create assigns all six unchanged, and the parameterless
 * constructor leaves each null.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{
    [DataContract]
    public class ApplicationTemplateSearchResultDTO
    {
        public ApplicationTemplateSearchResultDTO()
        {
            this.Identifier = null;
            this.Version = null;
            this.Name = null;
            this.ShortDescription = null;
            this.Icon = null;
            this.Defaults = null;
        }

        [DataMember]
        public string Identifier { get; set; }

        /// <summary>
        /// An opaque string here; this type does no comparison or parsing on it.
        /// </summary>
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ShortDescription { get; set; }

        [DataMember]
        public IconDTO Icon { get; set; }

        [DataMember]
        public ApplicationTemplateDefaultsDTO Defaults { get; set; }
        /// <summary>
        /// Static and not marked [DataMember], so it stays outside the serialized members even
        /// though it follows them directly. The icon and defaults objects are stored by reference.
        /// </summary>
        public static ApplicationTemplateSearchResultDTO Create(string identifier, string version, string name, string shortDescription, IconDTO icon, ApplicationTemplateDefaultsDTO defaults)
        {
            return new ApplicationTemplateSearchResultDTO
            {
                Identifier = identifier,
                Version = version,
                Name = name,
                ShortDescription = shortDescription,
                Icon = icon,
                Defaults = defaults
            };
        }
    }
}
