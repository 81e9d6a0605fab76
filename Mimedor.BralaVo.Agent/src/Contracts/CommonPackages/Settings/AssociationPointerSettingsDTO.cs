/*
 * Describes how one association pointer is drawn: a fill colour, a line colour, a line width and a
 * Path. All four are plain strings that are passed through without parsing or checks, so whatever
 * format the caller gives is kept unchanged.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class AssociationPointerSettingsDTO
    {
        [DataMember]
        public string FillColor { get; set; }

        [DataMember]
        public string LineColor { get; set; }
        
        [DataMember]
        public string LineWidth { get; set; }

        [DataMember]
        public string Path { get; set; }

        public AssociationPointerSettingsDTO()
        {
            FillColor = default;
            LineColor = default;
            LineWidth = default;
            Path = default;
        }

        /// <summary>
        /// Copies the four strings into a new instance, and a null argument leaves the matching
        /// property null.
        /// </summary>
        public static AssociationPointerSettingsDTO Create( string fillColor, string lineColor, string lineWidth, string path)
        {
            return new AssociationPointerSettingsDTO()
            {
                FillColor = fillColor,
                LineColor = lineColor,
                LineWidth = lineWidth,
                Path = path,
            };
        }
    }
}
