using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// A trait implemented by an element, an association end or an element type in the designer
/// settings.
/// </summary>
public class ImplementedTraitPersistable : IImplementedTraitPersistable
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }
}
