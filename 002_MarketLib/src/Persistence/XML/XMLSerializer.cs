/*
 * Loads objects from XML files and saves them to XML files with XmlSerializer.
 */
using System.IO;
using System.Xml.Serialization;

namespace Market.Lib.Persistence.XML
{
    /// <summary>
    /// Lê e grava objetos em arquivos XML
    /// </summary>
    public static class XMLSerializer
    {
        public static T Deserialize<T>(string file)
        {
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                // The serializer is built for T, so the file's root element must match T.
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void Serialize(object obj, string file)
        {
            using (FileStream stream = new FileStream(file, FileMode.Create))
            {
                // Uses the object's runtime type, and FileMode.Create overwrites any existing
                // file.
                new XmlSerializer(obj.GetType()).Serialize(stream, obj);
            }
        }
    }
}
