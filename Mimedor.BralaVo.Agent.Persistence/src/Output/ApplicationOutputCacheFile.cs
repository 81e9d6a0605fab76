/*
 * Records three hashes for one generated output file, keyed by its path so
 * XmlSerializableDictionary can index the entries.
 */
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Output
{
    public class ApplicationOutputCacheFile : IHasKey<string>
    {
        [XmlAttribute("path")]
        public string Path { get; set; }

        [XmlElement("templateOutputHash")]
        public string TemplateOutputHash { get; set; }

        [XmlElement("outputFileHash")]
        public string OutputFileHash { get; set; }

        /// <summary>
        /// Serialized under the element name cacheInvalidationDataHash, not the property name.
        /// </summary>
        [XmlElement("cacheInvalidationDataHash")]
        public string CacheInvalidationHash { get; set; }

        #region SortableKeyObject
        string IHasKey<string>.Key => this.Path;
        #endregion
    }
}
