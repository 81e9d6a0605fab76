/*
 * Carries one documentation topic as a data contract: title, description, icon URL and link
 * strings, tag and context id lists, and an optional priority. Create fills all seven members,
 * while the parameterless constructor leaves them at their defaults.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.DocumentationService
{
    [DataContract]
    public class DocumentationTopicDto
    {
        public DocumentationTopicDto()
        {
            this.Title = null;
            this.Description = null;
            this.Href = null;
            this.Tags = null;
            this.ContextIds = null;
        }

        /// <summary>
        /// No argument is checked or copied, and both lists are kept by reference.
        /// </summary>
        public static DocumentationTopicDto Create(string title, string description, string iconUrl, string href, List<string> tags, int? priority, List<string> contextIds)
        {
            return new DocumentationTopicDto
            {
                Title = title,
                Description = description,
                IconUrl = iconUrl,
                Href = href,
                Tags = tags,
                Priority = priority,
                ContextIds = contextIds
            };
        }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string IconUrl { get; set; }

        [DataMember]
        public string Href { get; set; }

        [DataMember]
        public List<string> Tags { get; set; }

        /// <summary>
        /// Nullable int, so a topic with no priority stays distinct from one with priority 0.
        /// </summary>
        [DataMember]
        public int? Priority { get; set; }

        [DataMember]
        public List<string> ContextIds { get; set; }

    }
}
