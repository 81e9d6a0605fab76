/*
 * Centralizes XML serialization for persistable objects, building one XmlSerializer per type on
 * demand and sharing it. Writes build a UTF-8 string and then write the file with retries. Reads
 * follow a fixed pipeline: optional cache lookup, retried read, optional schema migration,
 * deserialization, then load hooks. SyncFolder makes one folder hold exactly one file per given
 * item.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Agent.Persistence.Serialization
{
    public class XmlSerializationHelper
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> SerializerCache = new ConcurrentDictionary<Type, XmlSerializer>();

        private static readonly XmlSerializerNamespaces XmlSerializerNamespaces;
        private static readonly XmlWriterSettings XmlWriterSettings;

        /// <summary>
        /// Null until EnableCaching runs; while it is null, LoadFromFile neither reads nor fills a
        /// cache.
        /// </summary>
        private static ConcurrentDictionary<string, object> _fileCache;

        static XmlSerializationHelper()
        {
            XmlSerializerNamespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace suppresses the default xsi and xsd
            // declarations when WithoutNamespaces is requested.
            XmlSerializerNamespaces.Add(string.Empty, string.Empty);

            XmlWriterSettings = new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                Indent = true
            };
        }

        public static void SaveToFile<T>(string filename, T obj)
            where T : class
        {
            SaveToFile(filename, obj, SerializationOptions.None);
        }

        public static string Serialize<T>(T obj, SerializationOptions options) where T : class
        {
            var xmlSerializer = SerializerCache.GetOrAdd(typeof(T), type => new XmlSerializer(type));

            using var stringWriter = new Utf8StringWriter();
            var settings = XmlWriterSettings.Clone();
            settings.OmitXmlDeclaration = (options & SerializationOptions.OmitXmlDeclaration) != 0;
            using var xmlWriter = XmlWriter.Create(stringWriter, settings);

            try
            {
                if ((options & SerializationOptions.WithoutNamespaces) != 0)
                    xmlSerializer.Serialize(xmlWriter, obj, XmlSerializerNamespaces);
                else
                    xmlSerializer.Serialize(xmlWriter, obj);
            }
            catch (Exception ex)
            {
                throw new Exception($"Exception during serialization of {typeof(T)}", ex);
            }

            // Flushing and closing the XmlWriter before ToString pushes its buffered output into
            // the string writer, so the returned XML is complete.
            xmlWriter.Flush();
            xmlWriter.Close();

            stringWriter.Flush();
            stringWriter.Close();

            return stringWriter.ToString();
        }

        public static void SaveToFile<T>(string filename, T obj, SerializationOptions options)
            where T : class
        {
            // Serialization runs once, outside the retry, so only the file write is retried and a
            // serialization error fails at once.
            string output = Serialize(obj, options);

            FileSystemHelper.WithRetries(() =>
            {
                FileSystem.WriteAllText(filename, output);
            });
        }

        public static void EnableCaching()
        {
            // Replaces any existing cache, dropping the objects cached so far.
            _fileCache = new ConcurrentDictionary<string, object>();
        }

        public static void ClearCache()
        {
            // Requires EnableCaching first; with no cache, this throws NullReferenceException.
            _fileCache.Clear();
        }

        public static T LoadFromFile<T>(
            string filename, 
            bool loadThisFileOnly = false, 
            IXmlFileMigration migration = null, 
            Action<T> onLoad = null,
            bool skipCache = false)
            where T : class, IPersistable
        {
            Object result;
            // The key is the filename string exactly as passed, so different spellings of one path
            // get separate entries. A hit returns the same shared instance, not a copy, and
            // skipCache skips only this lookup.
            if (!skipCache && _fileCache?.TryGetValue(filename, out result) == true)
            {
                return (T) result;
            }
            
            if (!FileSystem.Exists(filename))
            {
                // Thrown outside the try, so a missing file surfaces as FileNotFoundException and
                // is not wrapped.
                throw new FileNotFoundException($"File not found: \"{filename}\"", filename);
            }

            T obj;
            try
            {
                var xmlSerializer = SerializerCache.GetOrAdd(typeof(T), type => new XmlSerializer(type));

                var reader = new StringReader(
                        FileSystemHelper.WithRetries(
                                func: () => FileSystem.ReadAllText(filename))
                    );
                // The migration rewrites the raw XML before deserialization: the text is parsed
                // with whitespace kept, updated in place, and turned back into a string for the
                // serializer.
                if (migration != null)
                {
                    var xDocument = XDocument.Load(reader, LoadOptions.PreserveWhitespace);
                    migration.UpdateSchema(xDocument);
                    reader = new StringReader(xDocument.ToString(SaveOptions.None));
                }

                obj = (T)xmlSerializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                // Any read, migration or deserialization failure, including a read that used up
                // its retries, is wrapped with the full path as context.
                throw CreateException<T>(ex, System.IO.Path.GetFullPath(filename));
            }

            obj.AbsolutePath = Mimedor.BralaVo.CrossPlatform.IO.Path.GetFullPath(filename);
            
            // onLoad runs before the object's own Load; both are skipped for loadThisFileOnly,
            // while OnAfterDeserialization below always runs.
            if (!loadThisFileOnly)
            {
                onLoad?.Invoke(obj);
                obj.Load();
            }

            obj.OnAfterDeserialization();

            // Cached only once fully initialized, and only when the load hooks have run.
            if (!loadThisFileOnly)
            {
                // TryAdd keeps an entry already present, so a skipCache load of a cached file
                // returns a new object while the cache keeps the older one.
                _fileCache?.TryAdd(filename, obj);
            }

            return obj;
        }

        /// <summary>
        /// Unlike LoadFromFile, this uses no cache, sets no AbsolutePath and applies no migration.
        /// The context only names the source in error messages, and failures in Load and
        /// OnAfterDeserialization are wrapped too.
        /// </summary>
        public static T LoadFromString<T>(string contents, string context) where T : class, IPersistable
        {
            var xmlSerializer = SerializerCache.GetOrAdd(typeof(T), type => new XmlSerializer(type));

            try
            {
                using (var reader = new StringReader(contents))
                {
                    var obj = (T)xmlSerializer.Deserialize(reader);
                    obj.Load();
                    obj.OnAfterDeserialization();
                    return obj;
                }
            }
            catch (Exception ex)
            {
                throw CreateException<T>(ex, context);
            }
        }

        /// <summary>
        /// Reads from the stream's current position and leaves disposing the stream to the caller;
        /// otherwise it behaves like LoadFromString.
        /// </summary>
        public static T LoadFromStream<T>(Stream stream, string context) where T : class, IPersistable
        {
            var xmlSerializer = SerializerCache.GetOrAdd(typeof(T), type => new XmlSerializer(type));

            try
            {
                var obj = (T)xmlSerializer.Deserialize(stream);
                obj.Load();
                obj.OnAfterDeserialization();
                return obj;
            }
            catch (Exception ex)
            {
                throw CreateException<T>(ex, context);
            }
        }

        /// <summary>
        /// Each file goes through LoadFromFile with default options, so the cache and load hooks
        /// apply. A missing directory yields an empty list, and one failing file aborts the whole
        /// call.
        /// </summary>
        public static IList<T> LoadFromDirectory<T>(string directory, string filenamePattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
            where T : class, IPersistable
        {
            var returnValue = new List<T>();

            foreach (var file in GetFilesInDirectory(directory, filenamePattern, searchOption))
            {
                returnValue.Add(LoadFromFile<T>(file));
            }

            return returnValue;
        }

        public static string[] GetFilesInDirectory(string directory, string filenamePattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            if (!Directory.Exists(directory))
            {
                return Array.Empty<string>();
            }
            return Directory.GetFiles(directory, filenamePattern, searchOption);
        }
        
        public static XmlCDataSection ToCDataSection(string data)
        {
            var xmlDocument = new XmlDocument();
            return xmlDocument.CreateCDataSection(data);
        }

        public static bool SyncFolder<T>(string path, IEnumerable<T> itemsToSave, Func<T, string> itemToFileName, string extension) where T : PersistableBase<T>
        {
            // A null list returns false without touching the disk. An empty list with no folder
            // also returns false and creates nothing, but an empty list with an existing folder
            // deletes every matching file there.
            if (itemsToSave == null)
            {
                return false;
            }
            var itemsToSaveArr = itemsToSave.ToArray();
            if (!itemsToSaveArr.Any() && !Directory.Exists(path))
            {
                return false;
            }

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            
            var changesMade = false;

            // Listed before saving, so files written by the loop below are never seen as stale;
            // forward slashes make these paths comparable with the saved keys.
            var existingFiles = Directory.GetFiles(path, $"*.{extension}")
                .Select(x => x.EnsureUsesForwardSlashPathSeparator())
                .ToArray();

            // Uses the platform comparer, so on a case-insensitive system abc.xml and ABC.xml
            // count as the same file. Two items that map to one name make Add throw after the
            // second one is already saved.
            var savedFiles = new Dictionary<string, string>(FileSystem.StringComparer);

            foreach (var item in itemsToSaveArr)
            {
                var filePath = Mimedor.BralaVo.CrossPlatform.IO.Path.Combine(path, $"{itemToFileName(item)}.{extension}");
                changesMade |= item.SaveIfChanged(filePath);
                savedFiles.Add(
                    key: filePath.EnsureUsesForwardSlashPathSeparator(),
                    value: filePath.EnsureUsesForwardSlashPathSeparator());
            }

            foreach (var existingFile in existingFiles)
            {
                if (!savedFiles.TryGetValue(existingFile, out var savedFile))
                {
                    // Delete the file as it is no longer used/saved:
                    FileSystemHelper.WithRetries(() =>
                    {
                        FileSystem.Delete(existingFile);
                    });
                    changesMade = true;
                    continue;
                }

                var existingFileName = Mimedor.BralaVo.CrossPlatform.IO.Path.GetFileName(existingFile);
                var savedFileName = Mimedor.BralaVo.CrossPlatform.IO.Path.GetFileName(savedFile);
                // A lookup match with a different name can only differ in case. Example: an
                // existing abc.xml and an item named ABC on Windows match ignoring case, so the
                // file is moved to ABC.xml to take the new casing.
                if (existingFileName != savedFileName)
                {
                    FileSystemHelper.WithRetries(() =>
                    {
                        System.IO.File.Move(existingFile, savedFile);
                    });
                    changesMade = true;
                    continue;
                }
            }

            return changesMade;
        }

        private static Exception CreateException<T>(Exception exception, string context)
        {
            return new Exception($"An error occurred during de-serialization of \"{context}\" to \"{typeof(T)}\". " +
                                 $"A common cause is that the XML of the file is not well-formed, possibly due to an incorrectly " +
                                 $"resolved source control management merge conflict.{Environment.NewLine}{Environment.NewLine}The underlying exception message was: {Environment.NewLine}{exception.Message}", exception);
        }
    }
}
