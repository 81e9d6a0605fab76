/*
 * Holds one path drawing entry as a serializable data contract: a condition function, a path
 * function, and line and fill styling, all kept as strings. The constructor leaves all six null.
 * Create copies its six string arguments in order, so swapping two neighbouring arguments still
 * compiles but stores them in the wrong fields.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class PathDrawSettingsDTO
    {
        public PathDrawSettingsDTO()
        {
            ConditionFunction = default;
            PathFunction = default;
            LineColor = default;
            LineWidth = default;
            LineDashArray = default;
            FillColor = default;
        }

        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PathDrawSettingsDTO Create(string conditionFunction, string pathFunction, string lineColor, string lineWidth, string lineDashArray, string fillColor)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.PathDrawSettingsDTO()
            {
                ConditionFunction = conditionFunction,
                PathFunction = pathFunction,
                LineColor = lineColor,
                LineWidth = lineWidth,
                LineDashArray = lineDashArray,
                FillColor = fillColor,
            };
        }

        [DataMember]
        public string ConditionFunction { get; set; }

        [DataMember]
        public string PathFunction { get; set; }

        [DataMember]
        public string LineColor { get; set; }

        /// <summary>
        /// Kept as text, so a width such as "2" is neither parsed nor range-checked here.
        /// </summary>
        [DataMember]
        public string LineWidth { get; set; }

        [DataMember]
        public string LineDashArray { get; set; }

        [DataMember]
        public string FillColor { get; set; }
    }
}
