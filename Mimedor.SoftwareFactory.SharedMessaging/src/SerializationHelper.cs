/*
 * Converts objects to indented XML strings and back, using XmlSerializer instances cached per
 * type. It also strips character references and "[digits m" sequences from text. ProcessManager
 * uses it for both layers of each message.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

public static class SerializationHelper
{
    /// <summary>
    /// The cache is keyed by type and shared by all three methods, so each XmlSerializer is built
    /// once per type. Under a race, GetOrAdd may run the factory twice but stores only one
    /// instance.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, XmlSerializer> SerializerCache = new();
    private static readonly Regex XmlEncodedCharRegex = new Regex($"&#x([0-9a-fA-F]+);", RegexOptions.Compiled);
    private static readonly Regex CommandPromptEncodedCharRegex = new Regex($"\\[[0-9]+m", RegexOptions.Compiled);

    public static string SerializeToXml(object data)
    {
        // Uses the runtime type, so a derived object such as ElementErrorMessage gets its own
        // serializer and root element.
        var serializer = SerializerCache.GetOrAdd(data.GetType(), type => new XmlSerializer(type));
        StringWriter stringWriter = new StringWriter();
        // With CheckCharacters false, text containing characters not allowed in XML is written
        // instead of throwing.
        XmlWriter xmlWriter = XmlWriter.Create(stringWriter,
            new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true, CheckCharacters = false });

        serializer.Serialize(xmlWriter, data);
        string resultXML = stringWriter.ToString();
        stringWriter.Close();

        return resultXML;
    }

    public static T DeserializeFromXml<T>(string xmlData)
    {
        var serializer = SerializerCache.GetOrAdd(typeof(T), type => new XmlSerializer(type));
        StringReader reader = new StringReader(xmlData);
        // Malformed XML makes Deserialize throw; ProcessManager's reader catches and logs that for
        // each line.
        var result = (T)serializer.Deserialize(reader);
        reader.Close();

        return result;
    }

    public static object DeserializeFromXml(Type messageType, string xmlData)
    {
        var serializer = SerializerCache.GetOrAdd(messageType, type => new XmlSerializer(type));
        StringReader reader = new StringReader(xmlData);
        object result = serializer.Deserialize(reader);
        reader.Close();

        return result;
    }

    /// <summary>
    /// Filters unwanted characters from arbitrary text, usually compiler outputs. 
    /// </summary>
    public static string PrepareMessage(string original)
    {
        var subject = original;
        // Captures[0] is the whole match, such as "&#x1B;", so the comparison is made against the
        // full string. In ordinal order "&" sorts before "2", so every match is removed.
        subject = XmlEncodedCharRegex.Replace(subject, m => string.Compare(m.Captures[0].Value, "21", StringComparison.Ordinal) < 0 ? string.Empty : m.Captures[0].Value);
        // Removes sequences such as "[32m" or "[0m", even when they appear in ordinary text.
        subject = CommandPromptEncodedCharRegex.Replace(subject, string.Empty);
        return subject;
    }
}
