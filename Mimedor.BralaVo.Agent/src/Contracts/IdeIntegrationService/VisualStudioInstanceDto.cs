/*
 * Data contract describing one instance by executable path, display name, milestone, pre-release
 * flag and semantic version string. Create assigns all five members unchanged.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.IdeIntegrationService
{
    [DataContract]
    public class VisualStudioInstanceDto
    {
        public VisualStudioInstanceDto()
        {
            this.ExecutablePath = null;
            this.DisplayName = null;
            this.Milestone = null;
            this.SemanticVersion = null;
        }

        [DataMember]
        public string ExecutablePath { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Milestone { get; set; }

        /// <summary>
        /// Defaults to false when the instance comes from the parameterless constructor.
        /// </summary>
        [DataMember]
        public bool IsPreRelease { get; set; }

        /// <summary>
        /// Kept as a plain string; this type does no parsing or format check on it.
        /// </summary>
        [DataMember]
        public string SemanticVersion { get; set; }

        public static VisualStudioInstanceDto Create(string executablePath, string displayName, string milestone, bool isPreRelease, string semanticVersion)
        {
            return new VisualStudioInstanceDto
            {
                ExecutablePath = executablePath,
                DisplayName = displayName,
                Milestone = milestone,
                IsPreRelease = isPreRelease,
                SemanticVersion = semanticVersion
            };
        }
    }
}
