using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model;

/// <summary>
/// The application template, by id and version, that an application or solution was created from.
/// </summary>
public class ApplicationTemplateReference : IApplicationTemplateReference
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("version")]
    public string Version { get; set; }

    public static ApplicationTemplateReference Create(string id, string version)
    {
        return new ApplicationTemplateReference
        {
            Id = id,
            Version = version
        };
    }
}
