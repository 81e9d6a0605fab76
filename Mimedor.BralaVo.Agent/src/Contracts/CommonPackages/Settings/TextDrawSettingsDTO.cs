/*
 * Holds one text drawing entry as a serializable data contract: condition, text and style function
 * strings, plus nested size and position settings. The constructor leaves all five null. Create
 * stores its arguments unchanged, and the nested objects by reference.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class TextDrawSettingsDTO
    {
        public TextDrawSettingsDTO()
        {
            ConditionFunction = default;
            TextFunction = default;
            StyleFunction = default;
            SizeSettings = default;
            PositionSettings = default;
        }

        /// <summary>
        /// The first three parameters are all strings, so swapping the condition, text and style
        /// arguments still compiles but stores them in the wrong properties.
        /// </summary>
        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TextDrawSettingsDTO Create(string conditionFunction, string textFunction, string styleFunction, Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SizeSettingsDTO sizeSettings, Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PositionSettingsDTO positionSettings)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TextDrawSettingsDTO()
            {
                ConditionFunction = conditionFunction,
                TextFunction = textFunction,
                StyleFunction = styleFunction,
                SizeSettings = sizeSettings,
                PositionSettings = positionSettings,
            };
        }

        [DataMember]
        public string ConditionFunction { get; set; }

        [DataMember]
        public string TextFunction { get; set; }

        [DataMember]
        public string StyleFunction { get; set; }

        /// <summary>
        /// Null after construction, so callers must check it before reading Width or Height;
        /// PositionSettings below is the same.
        /// </summary>
        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SizeSettingsDTO SizeSettings { get; set; }

        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PositionSettingsDTO PositionSettings { get; set; }
    }
}
