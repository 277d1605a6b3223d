/*
 * Writes T to an indented XML file and reads T back from a stream or from text, building a new
 * XmlSerializer on each call.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace TorbeRo.Backup.Engine.Utils
{
    /// <summary>
    /// XML (de)serialization of the backup metadata files.
    /// </summary>
    public static class SerializeHelper<T>
    {
        public static void ToXml(string path, T value, Type[] extraTypes = null, bool omitDeclaration = false)
        {
            // Extra types let members hold derived types; FromStream and FromText build their
            // serializers without any.
            var serializer = extraTypes == null ? new XmlSerializer(typeof(T)) : new XmlSerializer(typeof(T), extraTypes);
            // UTF8Encoding(false) writes no byte-order mark, and OmitXmlDeclaration drops the
            // leading xml line.
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), OmitXmlDeclaration = omitDeclaration };
            DiskFileManager.CreatePath(path);
            using (var writer = XmlWriter.Create(path, settings))
            {
                serializer.Serialize(writer, value);
            }
        }

        public static T FromStream(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(T));
            // Default reader settings leave the caller's stream open after this reader is
            // disposed.
            using (var reader = XmlReader.Create(stream))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public static T FromText(string text)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(text))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
