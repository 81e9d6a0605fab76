/*
 * Data contract for one choice of a settings field: a value string and its description, listed in
 * ApplicationTemplateSettings_FieldDTO.Options. Create assigns both unchanged.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{
    [DataContract]
    public class ApplicationTemplateSettings_FieldOptionDTO
    {
        public ApplicationTemplateSettings_FieldOptionDTO()
        {
            this.Value = null;
            this.Description = null;
        }

        public static ApplicationTemplateSettings_FieldOptionDTO Create(string value, string description)
        {
            return new ApplicationTemplateSettings_FieldOptionDTO
            {
                Value = value,
                Description = description
            };
        }

        /// <summary>
        /// Not compared against the owning field's Value or DefaultValue by this type.
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string Description { get; set; }

    }
}
