/*
 * Data contract for one settings field. It holds id, title, hint and module strings, a
 * ModuleSettingControlType, current and default values as strings, a required flag, and a list of
 * ApplicationTemplateSettings_FieldOptionDTO choices. Groups of these fields are held in
 * ApplicationTemplateSettings_GroupDTO.Settings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{
    [DataContract]
    public class ApplicationTemplateSettings_FieldDTO
    {
        public ApplicationTemplateSettings_FieldDTO()
        {
            this.Id = null;
            this.Title = null;
            this.Hint = null;
            this.Module = null;
            this.Value = null;
            this.DefaultValue = null;
            this.Options = null;
        }

        public static ApplicationTemplateSettings_FieldDTO Create(string id, string title, string hint, string module, ModuleSettingControlType controlType, string value, string defaultValue, bool isRequired, List<ApplicationTemplateSettings_FieldOptionDTO> options)
        {
            return new ApplicationTemplateSettings_FieldDTO
            {
                Id = id,
                Title = title,
                Hint = hint,
                Module = module,
                ControlType = controlType,
                Value = value,
                DefaultValue = defaultValue,
                IsRequired = isRequired,
                Options = options
            };
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Hint { get; set; }

        [DataMember]
        public string Module { get; set; }

        /// <summary>
        /// A non-nullable enum, so an instance from the parameterless constructor holds the enum's
        /// zero value rather than no value.
        /// </summary>
        [DataMember]
        public ModuleSettingControlType ControlType { get; set; }

        /// <summary>
        /// Value and DefaultValue are separate strings, and nothing here falls back from one to the
        /// other when Value is null.
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string DefaultValue { get; set; }

        [DataMember]
        public bool IsRequired { get; set; }

        /// <summary>
        /// Kept by reference when set through Create.
        /// </summary>
        [DataMember]
        public List<ApplicationTemplateSettings_FieldOptionDTO> Options { get; set; }

    }
}
