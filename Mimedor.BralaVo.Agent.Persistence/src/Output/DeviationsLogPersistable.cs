/*
 * Keeps a per-application log of file deviations in an XML file named after the application file.
 * For example, Shop.app gives Shop.deviations.log.xml in the same folder. Both load methods first
 * run MigrateFromOldFileName, so a log under the older name is folded in before anything is read.
 * ReplaceTargetIds rewrites correlation ids and then saves. The extension method picks one entry
 * per correlation id when duplicates exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;
using Mimedor.Utils.Logging;

// ReSharper disable once CheckNamespace
namespace Mimedor.BralaVo.Agent.Persistence.Output
{
    [XmlRoot("deviationsLog")]
    public class DeviationsLogPersistable : PersistableBase<DeviationsLogPersistable>
    {
        /// <summary>
        /// With .xml removed, this also builds the older file name that migration looks for.
        /// </summary>
        public const string FileExtension = "deviations.log.xml";

        [XmlArray("files")]
        [XmlArrayItem("file")]
        public List<FileDeviationPersistable> Files { get; set; } = new();

        public DeviationsLogPersistable()
        {
        }

        public DeviationsLogPersistable(string applicationFilePath)
        {
            AbsolutePath = GetPath(applicationFilePath);
        }

        [XmlElement("applicationId")]
        public string ApplicationId { get; set; }

        /// <summary>
        /// Returns null when no log exists once migration has run, whereas Load goes straight to
        /// the helper.
        /// </summary>
        public static DeviationsLogPersistable TryLoad(string applicationFilePath)
        {
            MigrateFromOldFileName(applicationFilePath);
            return FileSystem.Exists(GetPath(applicationFilePath))
                ? Load(applicationFilePath)
                : null;
        }

        public static DeviationsLogPersistable Load(string applicationFilePath)
        {
            MigrateFromOldFileName(applicationFilePath);
            return XmlSerializationHelper.LoadFromFile<DeviationsLogPersistable>(GetPath(applicationFilePath));
        }

        public void Save()
        {
            // Entries whose Count is zero or less are dropped, and the rest are sorted by
            // RelativePath, so the written order does not depend on the order in which entries
            // were added.
            Files = Files
                .Where(x => x.Count > 0)
                .OrderBy(x => x.RelativePath)
                .ToList();

            var directory = Path.GetDirectoryName(AbsolutePath);
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            Log.Info($"Saving deviations log : {AbsolutePath}");

            SaveIfChanged();
        }

        private static string GetPath(string applicationFilePath)
        {
            return System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(applicationFilePath),
                $"{System.IO.Path.GetFileNameWithoutExtension(applicationFilePath)}.{FileExtension}");
        }

        private static void MigrateFromOldFileName(string applicationFilePath)
        {
            // For Shop.app the old path is Shop.deviations.log and the new one is
            // Shop.deviations.log.xml, both beside the application file.
            var oldPath = System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(applicationFilePath),
                $"{System.IO.Path.GetFileNameWithoutExtension(applicationFilePath)}.{FileExtension.Replace(".xml", string.Empty)}");

            if (!FileSystem.Exists(oldPath))
            {
                return;
            }

            var path = GetPath(applicationFilePath);
            // When only the old file exists it is simply renamed, and the merge below runs only
            // when both files exist.
            if (!FileSystem.Exists(path))
            {
                System.IO.File.Move(oldPath, path);
                return;
            }

            var oldLog = XmlSerializationHelper.LoadFromFile<DeviationsLogPersistable>(oldPath);
            var newLog = XmlSerializationHelper.LoadFromFile<DeviationsLogPersistable>(path);
            // Entries in the new log whose correlation ids match, ignoring case, are looked up
            // through the first of them.
            var correlationIds = newLog.Files
                .GroupBy(x => x.CorrelationId, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            foreach (var item in oldLog.Files)
            {
                if (!correlationIds.TryGetValue(item.CorrelationId, out var existing))
                {
                    newLog.Files.Add(item);
                    continue;
                }

                // Hand-modified notes or approvals take precedence:
                var usesItem = !string.IsNullOrWhiteSpace(item.Notes) || !string.IsNullOrWhiteSpace(item.ApprovedByAccountName);
                var usesExisting = !string.IsNullOrWhiteSpace(existing.Notes) || !string.IsNullOrWhiteSpace(existing.ApprovedByAccountName);
                // An old entry replaces its match only if it has notes or an approval and the
                // match has neither; otherwise the entry already in the new log is kept.
                if (usesItem && !usesExisting)
                {
                    newLog.Files.Remove(existing);
                    newLog.Files.Add(item);
                }
            }

            // The merged log is written before the old file is deleted, so an exception while
            // saving leaves the old file in place.
            newLog.SaveIfChanged(path);
            FileSystem.Delete(oldPath);
        }

        /// <summary>
        /// Each correlation id is split on '#', and every part found in copyMap is replaced by the
        /// mapped object's Id. For example, "a#b" with a mapped to x becomes "x#b". Save runs
        /// afterwards.
        /// </summary>
        public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            foreach (var file in Files)
            {
                foreach (var existingId in file.CorrelationId.Split('#'))
                {
                    if (copyMap.TryGetValue(existingId, out var replacement))
                    {
                        file.CorrelationId = file.CorrelationId.Replace(existingId, replacement.Id);
                    }
                }
            }

            Save();
        }
    }

    public static class DeviationsLogPersistableExtensions
    {
        /// <summary>
        /// Returns an empty dictionary when the log or its list is null. Within a group (the key is
        /// compared with case here), the most recent approval wins, with unapproved entries ranking
        /// last. Ties then go to entries that have notes, and then to the latest UpdatedAt. For
        /// example, an approved entry beats a newer unapproved one that has notes.
        /// </summary>
        public static Dictionary<string, FileDeviationPersistable> GetFilesByCorrelationId(this DeviationsLogPersistable deviationsLog)
        {
            return deviationsLog?.Files?
                    .GroupBy(x => x.CorrelationId)
                    .Select(grouping => new
                    {
                        // Prefer latest approved, otherwise first with notes, etc. (only in cases when there are duplicates, is taken care of in regeneration):
                        Item = grouping
                            .OrderByDescending(deviation => deviation.ApprovedAt ?? DateTimeOffset.MinValue)
                            .ThenBy(x => string.IsNullOrWhiteSpace(x.Notes) ? 1 : 0)
                            .ThenByDescending(x => x.UpdatedAt)
                            .First()
                    }).ToDictionary(x => x.Item.CorrelationId, x => x.Item)
                ?? [];
        }
    }
}
