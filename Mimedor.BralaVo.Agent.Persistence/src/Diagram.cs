/*
 * Represents a diagram whose own XML holds only its id, name and comment. Its class and
 * association visuals are kept as separate files in folders named after the diagram id, beside the
 * diagram file. Those visual lists load lazily from disk on first read and are written back
 * through a folder sync on Save. CreateEmpty builds a diagram in memory that reads nothing from
 * disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Visual;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Persistence
{
    [XmlRoot("diagram")]
    public class Diagram : PersistableBase<Diagram>
    {
        public const string FileExtension = "diagram.config";
        
        /// <summary>
        /// XmlSerializer needs this parameterless constructor; the visual lists stay null here, so
        /// their first read loads them from disk.
        /// </summary>
        public Diagram()
        {
        }

        public Diagram(string id, string name, string comment, IList<ElementVisualPersistable> classVisuals, IList<AssociationVisualPersistable> associationVisuals)
        {
            Id = id;
            Name = name;
            Comment = comment;
            ClassVisuals = classVisuals;
            AssociationVisuals = associationVisuals;
        }
        
        /// <summary>
        /// Passing non-null empty lists means the getters below never read the disk for a new
        /// diagram; the id is a fresh GUID string.
        /// </summary>
        public static Diagram CreateEmpty(string viewName)
        {
            return new Diagram(Guid.NewGuid().ToString(), viewName, null, new List<ElementVisualPersistable>(), new List<AssociationVisualPersistable>());
        }

        public static Diagram Load(string path)
        {
            return XmlSerializationHelper.LoadFromFile<Diagram>(path);
        }
        
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("comment")]
        public string Comment { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        private IList<ElementVisualPersistable> _classVisuals;

        [XmlIgnore]
        public IList<ElementVisualPersistable> ClassVisuals
        {
            // Loads only while the field is null, from the top-level *.xml files in
            // DirectoryPath/Id/ClassVisuals; assigning null through the setter makes the next read
            // load again.
            get => _classVisuals ??= PersistableBase<ElementVisualPersistable>.LoadFromDirectory(Path.Combine(DirectoryPath, Id, "ClassVisuals"), "*.xml", SearchOption.TopDirectoryOnly, null);
            set => _classVisuals = value;
        }

        private IList<AssociationVisualPersistable> _associationVisuals;

        [XmlIgnore]
        public IList<AssociationVisualPersistable> AssociationVisuals
        {
            get => _associationVisuals ??= PersistableBase<AssociationVisualPersistable>.LoadFromDirectory(Path.Combine(DirectoryPath, Id, "AssociationVisuals"), "*.xml", SearchOption.TopDirectoryOnly, null);
            set => _associationVisuals = value;
        }

        public void Save(string absolutePath = null)
        {
            if (absolutePath != null)
            {
                if (AbsolutePath != null)
                {
                    // Visuals still unloaded are read from the current location before it changes.
                    _ = ClassVisuals;
                    _ = AssociationVisuals;
                }
                AbsolutePath = absolutePath;
            }
            SaveIfChanged();
            
            // The diagram file is saved first, then each visual list is synced into its own folder
            // under the diagram id, with each visual's Id used as its file name.
            this.SyncFolder(Path.Combine(DirectoryPath, this.Id, "ClassVisuals"), ClassVisuals, x => x.Id, "xml");
            this.SyncFolder(Path.Combine(DirectoryPath, this.Id, "AssociationVisuals"), AssociationVisuals, x => x.Id, "xml");
        }
    }
}
