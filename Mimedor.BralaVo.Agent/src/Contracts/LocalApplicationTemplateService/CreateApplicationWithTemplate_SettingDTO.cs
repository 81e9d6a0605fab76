/*
 * Data contract for one key/value string pair, listed in
 * CreateApplicationWithTemplateDTO.AdditionalSettings. Create assigns both strings as given, and
 * the constructor leaves both null.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{
    [DataContract]
    public class CreateApplicationWithTemplate_SettingDTO
    {
        public CreateApplicationWithTemplate_SettingDTO()
        {
            this.Key = null;
            this.Value = null;
        }

        public static CreateApplicationWithTemplate_SettingDTO Create(string key, string value)
        {
            return new CreateApplicationWithTemplate_SettingDTO
            {
                Key = key,
                Value = value
            };
        }

        /// <summary>
        /// Not checked here for null or for uniqueness within the list.
        /// </summary>
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }

    }
}
