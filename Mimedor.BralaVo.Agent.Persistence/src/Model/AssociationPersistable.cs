/*
 * Stores one association, with its two ends, type, stereotypes and comment, as an XML document
 * loaded through PersistableBase. Load restores what the XML does not carry: each end's
 * back-reference to this association, and end ids derived from the association id. The SDK
 * interface is served by explicit members, and ReplaceTargetIds forwards id remapping to both
 * ends.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    [XmlRoot("association")]
    public class AssociationPersistable : PersistableBase<AssociationPersistable>, Mimedor.Persistence.IAssociationPersistable
    {
        public const string FileExtension = "xml";

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("comment")]
        public string Comment { get; set; }

        [XmlElement("sourceEnd")]
        public AssociationEndPersistable SourceEnd { get; set; }

        [XmlElement("targetEnd")]
        public AssociationEndPersistable TargetEnd { get; set; }

        [XmlElement("associationType")]
        public string AssociationType { get; set; }

        [XmlElement("associationTypeId")]
        public string AssociationTypeId { get; set; }

        [XmlArray("stereotypes")]
        [XmlArrayItem("stereotype")]
        public List<StereotypePersistable> Stereotypes { get; set; } = [];

        [XmlElement("externalReference")]
        public string ExternalReference { get; set; }

        public override void Load()
        {
            base.Load();
            // The ends need this back-link for GetOtherEnd.
            SourceEnd.Association = this;
            TargetEnd.Association = this;

            // A missing source id becomes the association id reversed (for example, "ab12" gives
            // "21ba"), the same scheme AssociationPersistableCollection.Add uses. The target id is
            // always overwritten with the association id.
            if (SourceEnd.Id == null)
            {
                SourceEnd.Id = new string(Id.Reverse().ToArray());
            }

            TargetEnd.Id = Id;
        }

        public override string ToString()
        {
            return $"Association: {SourceEnd} -> {TargetEnd}";
        }

        public IReadOnlyCollection<ReferencedPackageInfo> GetActualReferencedPackages()
        {
            // A null Stereotypes list gives an empty array.
            return Stereotypes?.SelectMany(x => x.GetActualReferencedPackages()).Distinct().ToArray() ?? [];
        }

        Mimedor.Persistence.IAssociationEndPersistable Mimedor.Persistence.IAssociationPersistable.SourceEnd => SourceEnd;

        Mimedor.Persistence.IAssociationEndPersistable Mimedor.Persistence.IAssociationPersistable.TargetEnd => TargetEnd;

        Mimedor.Persistence.IStereotypePersistableCollection Mimedor.Persistence.IAssociationPersistable.Stereotypes => new StereotypePersistableCollection(this, Stereotypes);

        public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            SourceEnd.ReplaceTargetIds(copyMap);
            TargetEnd.ReplaceTargetIds(copyMap);
        }
    }
}
