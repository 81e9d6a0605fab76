/*
 * Holds an X and Y position as two strings in a serializable data contract, and nothing here
 * parses them as numbers. The constructor leaves both null, while Create sets them from its
 * arguments.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class PositionSettingsDTO
    {
        public PositionSettingsDTO()
        {
            X = default;
            Y = default;
        }

        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PositionSettingsDTO Create(string x, string y)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PositionSettingsDTO()
            {
                X = x,
                Y = y,
            };
        }

        [DataMember]
        public string X { get; set; }

        [DataMember]
        public string Y { get; set; }
    }
}
