using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace evdaro.Serialization
{
    /// <summary>
    /// Writes and reads a whole object graph (references and cycles kept) as binary data.
    /// </summary>
    public static class GraphSerializer
    {
        public static void Serialize(object obj, Stream stream)
        {
            new BinaryFormatter().Serialize(stream, obj);
        }

        public static T Deserialize<T>(Stream stream)
        {
            return (T)new BinaryFormatter().Deserialize(stream);
        }
    }
}
