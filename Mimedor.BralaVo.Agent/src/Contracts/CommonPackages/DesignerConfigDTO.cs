/*
 * Carries a designer's configuration as a data contract: its id, name and path, a start-page flag,
 * a ModelerSettingsDTO and two reference lists. One list holds plain strings and the other holds
 * DesignerSettingsReferenceDTO entries. Create fills every member in one call, and the
 * parameterless constructor leaves them null or false.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages
{
    [DataContract]
    public class DesignerConfigDTO
    {
        public DesignerConfigDTO()
        {
            this.Id = null;
            this.Name = null;
            this.AbsolutePath = null;
            this.Settings = null;
            this.PackageReferences = null;
            this.DesignerReferences = null;
        }

        /// <summary>
        /// Arguments are stored as given, so both lists are shared with the caller rather than
        /// copied.
        /// </summary>
        public static DesignerConfigDTO Create(string id, string name, string absolutePath, bool loadStartPage, ModelerSettingsDTO settings, List<string> packageReferences, List<DesignerSettingsReferenceDTO> designerReferences)
        {
            return new DesignerConfigDTO
            {
                Id = id,
                Name = name,
                AbsolutePath = absolutePath,
                LoadStartPage = loadStartPage,
                Settings = settings,
                PackageReferences = packageReferences,
                DesignerReferences = designerReferences
            };
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string AbsolutePath { get; set; }
        
        /// <summary>
        /// A bool, so it stays false unless Create or a setter supplies true.
        /// </summary>
        [DataMember]
        public bool LoadStartPage { get; set; }

        [DataMember]
        public ModelerSettingsDTO Settings { get; set; }

        [DataMember]
        public List<string> PackageReferences { get; set; }

        [DataMember]
        public List<DesignerSettingsReferenceDTO> DesignerReferences { get; set; }
    }
}
