/*
 * Gives a derived type T the ability to save itself to, and load itself from, an XML file through
 * XmlSerializer. The self-referencing constraint on T lets the static methods take and return the
 * derived type without casts at the call site. The instance SaveToFile casts itself to T and hands
 * off to the static overload. Both saving and loading record the path only after the stream is
 * closed, and CanDeserialize tests a file against T without loading it.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Cyletec
{
    //
    // Shell Object: http://codereview.stackexchange.com/questions/5329/is-controversial-a-generic-object-base-class
    [SerializableAttribute()]
    public abstract class XmlSerializableDocument<T>
        where T : XmlSerializableDocument<T>
    {
        //
        // FileName
        // FromFile: http://stackoverflow.com/questions/6283869/c-sharp-how-to-force-a-user-control-to-initialize-with-parameters-that-can-be-c
        protected String _FileName;
        /// <summary>
        /// XmlIgnore keeps the path out of the XML itself, so a loaded document's FileName always
        /// comes from where it was read.
        /// </summary>
        [XmlIgnore]
        public String FileName
        {
            get { return _FileName; }
        }

        public XmlSerializableDocument()
        {
            // A new instance starts with an empty path rather than null until it is saved or
            // loaded.
            _FileName = String.Empty;
        }

        //
        // Save
        public T SaveToFile(String fileName)
        {
            // The cast succeeds only when the runtime type is T or derives from it; otherwise it
            // throws InvalidCastException.
            return XmlSerializableDocument<T>.SaveToFile(fileName, (T)this);
        }

        public static T SaveToFile(String fileName, T serializableXmlDocument)
        {
            if (String.IsNullOrEmpty(fileName)) throw new System.ArgumentException("Save file name is not Specified or Null.");

            // StreamWriter creates the file or overwrites an existing one.
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(writer, serializableXmlDocument);
            }
            // Set only after serialization completes, so an exception leaves FileName at its
            // previous value.
            serializableXmlDocument._FileName = fileName;

            return serializableXmlDocument;
        }

        //
        // Load
        public static T LoadFromFile(String fileName)
        {
            if (String.IsNullOrEmpty(fileName)) throw new System.ArgumentException("Load file is not Specified or Null.");
            if (!File.Exists(fileName)) throw new FileNotFoundException("Load file (" + fileName + ") is not found.");

            T serializableXmlDocument = null;
            using (StreamReader reader = new StreamReader(fileName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // Deserialize throws InvalidOperationException when the XML is malformed or its
                // root does not match T.
                serializableXmlDocument = (T)serializer.Deserialize(reader);
            }
            serializableXmlDocument._FileName = fileName;

            return serializableXmlDocument;
        }

        //
        // Check
        public static bool CanDeserialize(String fileName)
        {
            bool result = false;

            if (String.IsNullOrEmpty(fileName)) throw new System.ArgumentException("Load file is not Specified or Null.");
            if (!File.Exists(fileName)) throw new FileNotFoundException("Load file (" + fileName + ") is not found.");

            using (Stream FileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // A null XmlResolver stops the reader from fetching external DTDs or entities
                // while the file is inspected.
                XmlReader reader = new XmlTextReader(FileStream) { XmlResolver = null };
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // This only checks whether the root element matches what T expects; true does not
                // guarantee that LoadFromFile will succeed on the rest of the content.
                result = serializer.CanDeserialize(reader);
            }

            return result;
        }

    } /* class XmlSerializableDocument */

} /* namespace Cyletec */
