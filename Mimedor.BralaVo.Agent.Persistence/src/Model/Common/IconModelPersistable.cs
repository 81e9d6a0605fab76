/*
 * Holds an icon's type and source for XML. Each can be read from either an attribute or a child
 * element, but only attributes are written, because the element getters return null. The explicit
 * interface property converts the type to and from the Mimedor.Persistence enum.
 */
using System;
using System.Xml.Serialization;
using Mimedor.Persistence;
using IconType = Mimedor.BralaVo.Common.Types.IconType;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class IconModelPersistable : IIconModelPersistable
    {
        private IconType? _type;
        private string _source;

        [XmlElement("type")]
        public string TypeElement
        {
            get => default;
            set
            {
                // An unparseable value leaves any earlier type in place instead of clearing it.
                _type = Enum.TryParse<IconType>(value, out var val) ? val : _type;
            }
        }

        [XmlAttribute("type")]
        public IconType Type
        {
            // Reading before any type has been set throws, because _type is still null.
            get => _type!.Value;
            set => _type = value;
        }

        [XmlElement("source")]
        public string SourceElement
        {
            get => default;
            // A null element value keeps the source already read from the attribute.
            set => _source = value ?? _source;
        }

        [XmlAttribute("source")]
        public string Source
        {
            get => _source;
            set => _source = value;
        }

        Mimedor.Persistence.IconType IIconModelPersistable.Type
        {
            get => EnumConverterExtensions.ToSdk(Type);
            set => Type = EnumConverterExtensions.ToInternal(value);
        }
    }
}
