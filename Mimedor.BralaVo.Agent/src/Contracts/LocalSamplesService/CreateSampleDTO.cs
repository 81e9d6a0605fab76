/*
 * Carries the inputs for creating a sample solution as a data contract: the sample and its
 * version, the names and paths to use, an icon, and flags for source inclusion and git ignore
 * entries. Create fills all ten DataMember properties from same-named arguments without checking
 * them.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;

namespace Mimedor.BralaVo.Agent.Contracts.LocalSamplesService
{
    [DataContract]
    public class CreateSampleDTO
    {
        [DataMember]
        public string SampleIdentifier { get; set; }
        [DataMember]
        public string SampleVersion { get; set; }
        [DataMember]
        public string SolutionName { get; set; }
        [DataMember]
        public string ApplicationName { get; set; }
        [DataMember]
        public string AssetRepositoryAddress { get; set; }
        [DataMember]
        public string SolutionFilePath { get; set; }
        [DataMember]
        public IconDTO Icon { get; set; }
        /// <summary>
        /// These are two adjacent bools, and Create takes them in the same order,
        /// setGitIgnoreEntries first. Swapped positional arguments still compile without warning.
        /// </summary>
        [DataMember]
        public bool SetGitIgnoreEntries { get; set; }
        [DataMember]
        public bool IncludeSourceCode { get; set; }
        [DataMember]
        public string Description { get; set; }
        /// <summary>
        /// Performs no path or identifier checks, so empty or null values reach the consumer
        /// exactly as given.
        /// </summary>
        public static CreateSampleDTO Create(string sampleIdentifier, string sampleVersion, string solutionName, string applicationName, string assetRepositoryAddress, string solutionFilePath, IconDTO icon, bool setGitIgnoreEntries, bool includeSourceCode, string description)
        {
            return new CreateSampleDTO
            {
                SampleIdentifier = sampleIdentifier,
                SampleVersion = sampleVersion,
                SolutionName = solutionName,
                ApplicationName = applicationName,
                AssetRepositoryAddress = assetRepositoryAddress,
                SolutionFilePath = solutionFilePath,
                Icon = icon,
                SetGitIgnoreEntries = setGitIgnoreEntries,
                IncludeSourceCode = includeSourceCode,
                Description = description
            };
        }
    }
}
