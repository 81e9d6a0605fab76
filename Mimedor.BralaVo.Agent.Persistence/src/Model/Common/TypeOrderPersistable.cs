using System;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// One accepted child type and its place in the list of child types. The element text is the
/// type name. Two entries are equal when they have the same TypeId, or, without a TypeId, the same
/// type name.
/// </summary>
public class TypeOrderPersistable : IEquatable<TypeOrderPersistable>
{
    [XmlAttribute("order")]
    public int Order { get; set; }

    [XmlAttribute("typeId")]
    public string TypeId { get; set; }

    [XmlText]
    public string Type { get; set; }

    /// <summary>
    /// A file without allowMultiple allows multiple children of the type.
    /// </summary>
    [XmlAttribute("allowMultiple")]
    public bool AllowMultiple { get; set; } = true;

    public bool Equals(TypeOrderPersistable other)
    {
        if (other is null)
        {
            return false;
        }

        return Key == other.Key;
    }

    public override bool Equals(object obj) => Equals(obj as TypeOrderPersistable);

    public override int GetHashCode() => Key?.GetHashCode() ?? 0;

    private string Key => TypeId ?? Type;

    public override string ToString() => Type;
}
