/*
 * XML enum of editor control types. XML names differ from member names, for example TextBox is
 * written as "text" and ItemList as "item-list". TextBox is the default.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public enum StereotypePropertyControlType
{
    [XmlEnum("text")]
    TextBox,

    [XmlEnum("number")]
    Number,

    [XmlEnum("checkbox")]
    Checkbox,

    [XmlEnum("textarea")]
    TextArea,

    [XmlEnum("select")]
    Select,

    [XmlEnum("multi-select")]
    MultiSelect,

    [XmlEnum("function")]
    Function,

    [XmlEnum("icon")]
    Icon,

    [XmlEnum("decimal")]
    Decimal,

    [XmlEnum("item-list")]
    ItemList
}
