/*
 * Holds a diagram's target package id and its element and association visuals. The visuals are
 * stored outside the diagram's XML, as one XML file per visual in two subfolders of a given
 * directory. Load reads every top-level .xml file in ClassVisuals and AssociationVisuals,
 * SaveIfChanged syncs those folders with the in-memory lists, and ReplaceTargetIds rewrites ids
 * after a copy. The visual lists stay null until Load or the setters fill them, and both other
 * methods iterate them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Visual;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    public class DiagramPersistable
    {
        [XmlIgnore]
        private IList<ElementVisualPersistable> _classVisuals;

        [XmlIgnore]
        private IList<AssociationVisualPersistable> _associationVisuals;

        public DiagramPersistable()
        {
        }

        [XmlElement("targetPackageId")]
        public string TargetPackageId { get; set; }

        [XmlIgnore]
        public IList<ElementVisualPersistable> ClassVisuals
        {
            get => _classVisuals;
            set => _classVisuals = value;
        }

        [XmlIgnore]
        public IList<AssociationVisualPersistable> AssociationVisuals
        {
            get => _associationVisuals;
            set => _associationVisuals = value;
        }

        public void Load(string directoryPath)
        {
            _classVisuals = XmlSerializationHelper.LoadFromDirectory<ElementVisualPersistable>(
                directory: Path.Combine(directoryPath, "ClassVisuals"),
                filenamePattern: "*.xml",
                searchOption: System.IO.SearchOption.TopDirectoryOnly);

            _associationVisuals = XmlSerializationHelper.LoadFromDirectory<AssociationVisualPersistable>(
                directory: Path.Combine(directoryPath, "AssociationVisuals"),
                filenamePattern: "*.xml",
                searchOption: System.IO.SearchOption.TopDirectoryOnly);
        }

        public bool SaveIfChanged(string directoryPath)
        {
            // Files are named by each visual's Id plus the xml extension.
            var changed1 = XmlSerializationHelper.SyncFolder(
                path: Path.Combine(directoryPath, "ClassVisuals"),
                itemsToSave: ClassVisuals,
                itemToFileName: x => x.Id,
                extension: "xml");

            var changed2 = XmlSerializationHelper.SyncFolder(
                path: Path.Combine(directoryPath, "AssociationVisuals"),
                itemsToSave: AssociationVisuals,
                itemToFileName: x => x.Id,
                extension: "xml");

            // Both syncs run before the results are combined, so a change in the first folder does
            // not skip saving the second.
            return changed1 || changed2;
        }

        public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            // The package id, and each visual Id below, is replaced by the Id of the mapped copy
            // when it is found as a key.
            if (copyMap.TryGetValue(TargetPackageId, out var targetPackageIdValue))
            {
                TargetPackageId = targetPackageIdValue.Id;
            }

            foreach (var classVisual in ClassVisuals)
            {
                if (copyMap.TryGetValue(classVisual.Id, out var value))
                {
                    classVisual.Id = value.Id;
                }
            }

            foreach (var associationVisual in AssociationVisuals)
            {
                if (copyMap.TryGetValue(associationVisual.Id, out var value))
                {
                    associationVisual.Id = value.Id;
                }

                // SourceId and TargetId may hold several ids joined by '|'. Each part found in
                // copyMap is replaced within the string; for example, "a|b" with a mapped to x
                // becomes "x|b".
                foreach (var targetId in associationVisual.TargetId.Split('|'))
                {
                    if (copyMap.TryGetValue(targetId, out var value2))
                    {
                        associationVisual.TargetId = associationVisual.TargetId.Replace(targetId, value2.Id);
                    }
                }

                foreach (var sourceId in associationVisual.SourceId.Split('|'))
                {
                    if (copyMap.TryGetValue(sourceId, out var value2))
                    {
                        associationVisual.SourceId = associationVisual.SourceId.Replace(sourceId, value2.Id);
                    }
                }
            }
        }
    }
}
