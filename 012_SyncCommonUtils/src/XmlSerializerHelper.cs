/*
 * Wraps XmlSerializer to read and write objects as XML strings or files, creating a new serializer
 * for each call.
 */
using System.IO;
using System.Xml.Serialization;

using Sync.Common.Contracts;

namespace Sync.Common.Utils
{
    public static class XmlSerializerHelper
    {
        public static T DeserializeFromString<T>(string xmlString)
        {
            Guard.NotNullOrEmpty(xmlString, "xmlString");

            var serializer = new XmlSerializer(typeof (T));
            using (var stringReader = new StringReader(xmlString))
            {
                return (T)serializer.Deserialize(stringReader);
            }
        }

        public static T DeserializeFromFile<T>(string filePath)
        {
            Guard.NotNullOrEmpty(filePath, "filePath");

            // Checked first so that the error names the missing path.
            if (!File.Exists(filePath))
                throw new FileNotFoundException(string.Format("{0} not found", filePath));

            var serializer = new XmlSerializer(typeof(T));
            // Opened read-only with FileShare.Read, so other readers can open the file meanwhile
            // but writers can't.
            using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return (T)serializer.Deserialize(stream);
            }
        }

        public static void SerializeToFile<T>(string filePath, T @object) where T : class
        {
            Guard.NotNull(@object, "object");
            Guard.NotNullOrEmpty(filePath, "filePath");

            var serializer = new XmlSerializer(typeof(T));
            // FileMode.Create replaces the contents of any existing file.
            using (var stream = File.Open(filePath, FileMode.Create))
            {
                serializer.Serialize(stream, @object);
            }
        }

        public static string SerializeToString(object obj)
        {
            Guard.NotNull(obj, "obj");

            // Uses the runtime type, so a derived object's own members are written. The file
            // method, by contrast, serializes as T.
            var serializer = new XmlSerializer(obj.GetType());
            using (var stringWriter = new StringWriter())
            {
                serializer.Serialize(stringWriter, obj);

                // StringWriter reports UTF-16, so the XML declaration names utf-16.
                return stringWriter.ToString();
            }
        }
    }
}
