/*
 * Describes a single module setting for display and editing: title, hint, owning module, order
 * priority, control type, current value, optional choices and two condition strings.
 * ApplicationModuleSettingsDTO groups these settings per module.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
    {
    [DataContract]
    public class ModuleSettingDTO
    {
        public ModuleSettingDTO()
        {
            Id = null;
            Title = null;
            Hint = null;
            Module = null;
            Value = null;
            Options = null;
        }

        /// <summary>
        /// The parameterless constructor leaves OrderPriority and ControlType, both value types, at
        /// their defaults, so only Create or a setter gives them other values. The options list is
        /// kept by reference.
        /// </summary>
        public static ModuleSettingDTO Create(
            string id,
            string title,
            string hint,
            string module,
            int orderPriority,
            ModuleSettingControlType controlType,
            string value,
            string isRequiredFunction,
            string isActiveFunction,
            List<ModuleSettingOptionDTO> options)
        {
            return new()
            {
                Id = id,
                Title = title,
                Hint = hint,
                Module = module,
                OrderPriority = orderPriority,
                ControlType = controlType,
                Value = value,
                IsRequiredFunction = isRequiredFunction,
                IsActiveFunction = isActiveFunction,
                Options = options,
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
        [DataMember]
        public int OrderPriority { get; set; }
        [DataMember]
        public ModuleSettingControlType ControlType { get; set; }
        [DataMember]
        public string Value { get; set; }
        /// <summary>
        /// IsRequiredFunction and IsActiveFunction are plain strings here. Nothing in this type
        /// evaluates them, so their meaning comes from whatever code reads them.
        /// </summary>
        [DataMember]
        public string IsRequiredFunction { get; set; }
        [DataMember]
        public string IsActiveFunction { get; set; }
        [DataMember]
        public List<ModuleSettingOptionDTO> Options { get; set; }

    }
    }
