/*
 * One installed module entry in the output cache, keyed by ModuleId, with an invalidated flag
 * written as an attribute.
 */
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Output;

public class ApplicationOutputCacheModule : IHasKey<string>
{
    [XmlAttribute("id")]
    public string ModuleId { get; set; }

    [XmlAttribute("invalidated")]
    public bool Invalidated { get; set; }

    #region SortableKeyObject
    string IHasKey<string>.Key => this.ModuleId;
    #endregion
}
