/*
 * Describes one generated file in the current output log, keyed by its relative path. It holds the
 * template version, project, correlation id, overwrite behaviour and the models the file came
 * from. Empty or default values are left out of the XML through the ShouldSerialize methods.
 * ReplaceTargetIds remaps each id it holds after a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.Templates;

// ReSharper disable once CheckNamespace
namespace Mimedor.BralaVo.Agent.Persistence.Output
{
    public class OutputLogFile
    {
        private OutputLogFileModel[] _models = Array.Empty<OutputLogFileModel>();

        [XmlAttribute("relativePath")]
        public string RelativePath { get; set; }

        [XmlElement("templateVersion")]
        public string TemplateVersion { get; set; }

        public bool ShouldSerializeTemplateVersion()
            => !string.IsNullOrWhiteSpace(TemplateVersion);

        [XmlElement("projectId")]
        public string ProjectId { get; set; }

        public bool ShouldSerializeProjectId()
            => !string.IsNullOrWhiteSpace(ProjectId);

        [XmlElement("correlationId")]
        public string CorrelationId { get; set; }

        [XmlElement("overwriteBehaviour")]
        public OverwriteBehaviour OverwriteBehaviour { get; set; }

        public bool ShouldSerializeOverwriteBehaviour()
            => OverwriteBehaviour != default;

        [XmlArray("models")]
        [XmlArrayItem("model")]
        public OutputLogFileModel[] Models
        {
            // Models never returns null, even after null is assigned, so callers and
            // ReplaceTargetIds can enumerate it without checks.
            get => _models ?? Array.Empty<OutputLogFileModel>();
            set => _models = value;
        }

        public bool ShouldSerializeModels() => Models?.Any() == true;

        public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            // A null ProjectId is looked up as an empty string, so only a map entry keyed by ""
            // can replace it.
            if (copyMap.TryGetValue(ProjectId ?? "", out var projectReplacement))
            {
                ProjectId = projectReplacement.Id;
            }

            if (CorrelationId != null)
            {
                // This is the same '#'-split rewrite as in the deviations log. For example, "p#m"
                // with m mapped to n becomes "p#n".
                foreach (var existingId in CorrelationId.Split('#'))
                {
                    if (copyMap.TryGetValue(existingId, out var replacement))
                    {
                        CorrelationId = CorrelationId.Replace(existingId, replacement.Id);
                    }
                }
            }

            foreach (var model in Models)
            {
                model.ReplaceTargetIds(copyMap);
            }
        }
    }
}
