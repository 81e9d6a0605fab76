using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model;

/// <summary>
/// A generic type parameter declared on an element.
/// </summary>
public class GenericType : IGenericTypePersistable, IIdentifiablePersistable
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }
}
