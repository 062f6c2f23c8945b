/*
 * Gives a derived type T the ability to save itself to, and load itself from, a YAML file through
 * YamlDotNet, following the same self-typed pattern as the XML variant. FileName is an
 * auto-property that only this class and its subclasses can set. Saving and loading assign it
 * after the stream closes. Loading also rejects a file that yields no object.
 */
using System;
using System.IO;

using YamlDotNet.Serialization;

namespace Cyletec
{
    //
    // Shell Object: http://codereview.stackexchange.com/questions/5329/is-controversial-a-generic-object-base-class

    [SerializableAttribute()]
    public abstract class YamlSerializableDocument<T>
        where T : YamlSerializableDocument<T>
    {
        /// <summary>
        /// YamlIgnore leaves the path out of the YAML that is written and read, so it never travels
        /// with the data.
        /// </summary>
        [YamlIgnoreAttribute()]
        public String FileName { get; protected set; }

        public YamlSerializableDocument()
        {
            FileName = String.Empty;
        }

        //
        // Save
        public T SaveToFile(String fileName)
        {
            // Throws InvalidCastException unless the runtime type is T or derives from it.
            return YamlSerializableDocument<T>.SaveToFile(fileName, (T)this);
        }

        public static T SaveToFile(String fileName, T serializableYamlDocument)
        {
            if (String.IsNullOrEmpty(fileName)) throw new System.ArgumentException("Save file name is not Specified or Null.");

            // Creates the file or overwrites an existing one.
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                Serializer serializer = new Serializer();
                serializer.Serialize(writer, serializableYamlDocument);
            }
            // Reached only if serialization succeeded; an exception leaves FileName at its
            // previous value.
            serializableYamlDocument.FileName = fileName;

            return serializableYamlDocument;
        }

        //
        // Load
        public static T LoadFromFile(String fileName)
        {
            if (String.IsNullOrEmpty(fileName)) throw new System.ArgumentException("Load file is not Specified or Null.");
            if (!File.Exists(fileName)) throw new FileNotFoundException("Load file (" + fileName + ") is not found.");

            T serializableYamlDocument = null;
            using (StreamReader reader = new StreamReader(fileName))
            {
                Deserializer deserializer = new Deserializer();
                // Maps the YAML mapping onto T's properties; content that does not fit T makes
                // this throw.
                serializableYamlDocument = deserializer.Deserialize<T>(reader);
            }
            // An empty YAML document yields null, which is refused here.
            if (serializableYamlDocument == null) throw new InvalidDataException("Load file (" + fileName + ") is empty.");
            // Replaces the empty string that the constructor set during deserialization.
            serializableYamlDocument.FileName = fileName;

            return serializableYamlDocument;
        }

    } /* class YamlSerializableDocument */

} /* namespace Cyletec */
