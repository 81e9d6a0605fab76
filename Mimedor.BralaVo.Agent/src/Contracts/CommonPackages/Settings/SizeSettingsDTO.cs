/*
 * Holds a Width and Height as two strings in a serializable data contract, used by element, text
 * and SVG drawing settings. Neither value is parsed or checked, and the constructor leaves both
 * null until they are set.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class SizeSettingsDTO
    {
        public SizeSettingsDTO()
        {
            Width = default;
            Height = default;
        }

        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SizeSettingsDTO Create(string width, string height)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.SizeSettingsDTO()
            {
                Width = width,
                Height = height,
            };
        }

        [DataMember]
        public string Width { get; set; }

        [DataMember]
        public string Height { get; set; }
    }
}
