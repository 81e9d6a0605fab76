/*
 * Holds one SVG drawing entry as a serializable data contract: a condition function string, an
 * absolute path string, and nested size and position settings. The constructor leaves all four
 * null, so drawing code must handle missing size or position objects. Create stores the given
 * objects by reference, so one SizeSettingsDTO passed to several entries is shared by all of them.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class SvgResourceDrawSettingsDTO
    {
        public SvgResourceDrawSettingsDTO()
        {
            ConditionFunction = default;
            AbsolutePath = default;
            SizeSettings = default;
            PositionSettings = default;
        }

        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SvgResourceDrawSettingsDTO Create(string conditionFunction, string absolutePath, Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SizeSettingsDTO sizeSettings, Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PositionSettingsDTO positionSettings)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SvgResourceDrawSettingsDTO()
            {
                ConditionFunction = conditionFunction,
                AbsolutePath = absolutePath,
                SizeSettings = sizeSettings,
                PositionSettings = positionSettings,
            };
        }

        [DataMember]
        public string ConditionFunction { get; set; }

        /// <summary>
        /// Stored as given; nothing here checks that the path exists or is absolute.
        /// </summary>
        [DataMember]
        public string AbsolutePath { get; set; }

        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SizeSettingsDTO SizeSettings { get; set; }

        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PositionSettingsDTO PositionSettings { get; set; }
    }
}
