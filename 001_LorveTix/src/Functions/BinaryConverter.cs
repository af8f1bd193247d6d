/*
 * Converts an object graph to bytes with BinaryFormatter and back. AppController.DataSave and
 * DataLoad use this pair for settings.store and catch the exceptions it throws.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace LorveTix.Functions
{
    public static class BinaryConverter
    {
        public static byte[] ObjectToBytes(object obj)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        public static object BytesToObject(byte[] bytes)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                return formatter.Deserialize(stream);
            }
        }
    }
}
