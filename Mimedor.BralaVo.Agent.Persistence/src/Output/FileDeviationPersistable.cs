/*
 * Records one file's deviation count and hashes, who last changed it, and an optional approval
 * with notes. Update and Approve compare the incoming deviations hash with the stored one: an
 * unchanged hash keeps the existing record, while a different hash records a new count and author.
 * Update also clears the approval when the hash changes. Blank optional fields are left out of the
 * XML through the ShouldSerialize methods.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Output
{
    public class FileDeviationPersistable
    {
        [XmlElement("correlationId")]
        public string CorrelationId { get; set; }

        [XmlElement("path")]
        public string RelativePath { get; set; }

        [XmlElement("count")]
        public int Count { get; set; }

        [XmlElement("updatedByAccountName")]
        public string UpdatedByAccountName { get; set; }

        [XmlElement("updatedByDisplayName")]
        public string UpdatedByDisplayName { get; set; }

        [XmlElement("updatedAt")]
        public DateTimeOffset UpdatedAt { get; set; }

        [XmlElement("approvedByAccountName")]
        public string ApprovedByAccountName { get; set; }

        public bool ShouldSerializeApprovedByAccountName() => !string.IsNullOrWhiteSpace(ApprovedByAccountName);

        [XmlElement("approvedByDisplayName")]
        public string ApprovedByDisplayName { get; set; }

        public bool ShouldSerializeApprovedByDisplayName() => !string.IsNullOrWhiteSpace(ApprovedByDisplayName);

        [XmlElement("approvedAt")]
        public DateTimeOffset? ApprovedAt { get; set; }

        public bool ShouldSerializeApprovedAt() => ApprovedAt.HasValue;

        private string _notes;

        [XmlIgnore]
        public string Notes
        {
            get => _notes;
            // Blank or whitespace notes are stored as null, so notes made only of spaces count as
            // absent everywhere.
            set => _notes = string.IsNullOrWhiteSpace(value) ? null : value;
        }

        [XmlElement("notes")]
        public XmlCDataSection NotesCData
        {
            // Notes travel as a CDATA section, and on load the section's text goes back through
            // the Notes setter.
            get => XmlSerializationHelper.ToCDataSection(Notes);
            set => Notes = value?.Value;
        }

        public bool ShouldSerializeNotesCData() => !string.IsNullOrWhiteSpace(Notes);

        [XmlElement("deviationsHash")]
        public string DeviationsHash { get; set; }

        [XmlElement("fileHash")]
        public string FileHash { get; set; }

        /// <summary>
        /// FileHash and RelativePath are always refreshed. getDeviationsHashCrLf runs only when the
        /// plain hash differs, and a match with either hash leaves the count, author and approval
        /// unchanged.
        /// </summary>
        public void Update(
            string relativePath,
            int count,
            string deviationsHash,
            Func<string> getDeviationsHashCrLf,
            string fileHash,
            string accountName,
            string accountDisplayName)
        {
            FileHash = fileHash;
            RelativePath = relativePath;

            if (DeviationsHash == deviationsHash ||
                (getDeviationsHashCrLf != null && DeviationsHash == getDeviationsHashCrLf()))
            {
                return;
            }

            Count = count;
            UpdatedByAccountName = accountName;
            UpdatedByDisplayName = accountDisplayName;
            // Any real change removes the approval. Only the plain hash is stored, never the one
            // from getDeviationsHashCrLf.
            UpdatedAt = DateTimeOffset.UtcNow;
            ApprovedByAccountName = null;
            ApprovedByDisplayName = null;
            ApprovedAt = null;
            DeviationsHash = deviationsHash;
        }

        public void Approve(
            int count,
            string deviationsHash,
            string fileHash,
            string accountName,
            string accountDisplayName)
        {
            FileHash = fileHash;

            // Approving an unchanged entry that is already approved keeps the first approver and
            // time; only FileHash moves.
            if (DeviationsHash == deviationsHash && ApprovedByAccountName != null)
            {
                return;
            }

            // A different hash is first recorded as a change by the approver, so a fresh approval
            // always belongs to the current hash.
            if (DeviationsHash != deviationsHash)
            {
                Count = count;
                UpdatedByAccountName = accountName;
                UpdatedByDisplayName = accountDisplayName;
                UpdatedAt = DateTimeOffset.UtcNow;
                DeviationsHash = deviationsHash;
            }

            ApprovedByAccountName = accountName;
            ApprovedByDisplayName = accountDisplayName;
            ApprovedAt = DateTimeOffset.UtcNow;
        }

        public void RevokeApproval()
        {
            ApprovedByAccountName = null;
            ApprovedByDisplayName = null;
            ApprovedAt = null;
        }
    }
}
