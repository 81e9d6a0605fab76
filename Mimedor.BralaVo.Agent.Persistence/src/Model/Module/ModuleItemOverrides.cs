/*
 * Holds the overrides for one module item, keyed by the item's id, serialized as add entries under
 * an overrides element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

public class ModuleItemOverrides : IModuleItemOverride
{
    public ModuleItemOverrides()
    {
        // The list starts empty so callers can add entries to a new instance before anything is
        // loaded.
        Overrides = new List<OverrideValue>();
    }

    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlArray("overrides")]
    [XmlArrayItem("add")]
    public List<OverrideValue> Overrides { get; set; }
}
