/*
 * Event carrying a list of per-file decisions, where each ChangeConfirmation names a file and says
 * whether its change is to be performed.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Mimedor.BralaVo.Agent.Events
{
    public class ConfirmFileChangesMessage : IIpcEvent
    {
        public ConfirmFileChangesMessage()
        {
            // Starting with an empty list lets callers add confirmations straight after default
            // construction without a null check.
            Confirmations = new List<ChangeConfirmation>();
        }

        public List<ChangeConfirmation> Confirmations { get; set; }
        public string ContextId { get; set; }
    }

    public class ChangeConfirmation
    {
        public ChangeConfirmation(string fileName, bool performChange)
        {
            FileName = fileName;
            PerformChange = performChange;
        }

        /// <summary>
        /// XmlSerializer requires a parameterless constructor to create instances.
        /// </summary>
        public ChangeConfirmation()
        {
        }

        [XmlElement]
        public string FileName { get; set; }

        [XmlElement]
        public bool PerformChange { get; set; }

        /// <summary>
        /// Neither constructor sets IsIgnored, so it stays false unless assigned.
        /// </summary>
        [XmlElement]
        public bool IsIgnored { get; set; }
    }
}
