/*
 * XML enum of module setting controls. Hidden is -1, so the default value 0 is TextBox; later
 * members count up from there.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model;

public enum ModuleSettingControlType
{
    [XmlEnum("hidden")]
    Hidden = -1,

    [XmlEnum("text")]
    TextBox = 0,

    [XmlEnum("number")]
    Number,

    [XmlEnum("checkbox")]
    Checkbox,

    [XmlEnum("switch")]
    Switch,

    [XmlEnum("textarea")]
    TextArea,

    [XmlEnum("select")]
    Select,

    [XmlEnum("multi-select")]
    MultiSelect
}
