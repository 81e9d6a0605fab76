using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model;

/// <summary>
/// One asset repository. Order is where a solution or application entry is placed among the
/// global ones and is left out when null; Context tells which file the entry belongs to and is
/// not stored, since each file holds a single context.
/// </summary>
public class AssetRepositoryEntry
{
    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("address")]
    public string Address { get; set; }

    [XmlAttribute("isBuiltIn")]
    public bool IsBuiltIn { get; set; }

    [XmlElement("order")]
    public int? Order { get; set; }

    public bool ShouldSerializeOrder() => Order.HasValue;

    [XmlIgnore]
    public RepositoryContext Context { get; set; }
}
