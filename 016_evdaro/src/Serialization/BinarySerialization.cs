/*
 * Saves an object to a file and reads one back through GraphSerializer, opening the file stream
 * around each call, and declares attribute types, all empty except SerializerAttribute, which
 * records one Type. Both helpers catch every exception: under a debugger it is rethrown, otherwise
 * a message box shows its message, so ToGraph returns normally and FromGraph returns null after a
 * failure.
 */
using evdaro.Assorted;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace evdaro.Serialization
{
    public static class BinarySerialization
    {
        public static void ToGraph(this object obj, string filename)
        {
            try
            {
                // Create truncates an existing file, so no old bytes remain after the new data.
                using (var file = File.Create(filename))
                {
                    GraphSerializer.Serialize(obj, file);
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached) throw ex;
                MessageBox.Show("Error on serializing object to graph: \n" + ex.Message);
            }
        }

        /// <summary>
        /// The class constraint lets the catch path return null, so callers must expect null
        /// whenever reading failed outside a debugger, including when the file does not exist,
        /// since OpenRead throws then.
        /// </summary>
        public static T FromGraph<T>(string filename)
            where T: class
        {
            try
            {
                using (var file = File.OpenRead(filename))
                {
                    return GraphSerializer.Deserialize<T>(file);
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached) throw ex;
                MessageBox.Show("Error on deserializing object from graph: \n" + ex.Message);
            }
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public class DoNotSerialize : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DoNotChecksum : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SerializerId : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateUsingEvent : Attribute
    {
    }

    /// <summary>
    /// AllowMultiple lets one class carry several of these, each naming a different type in
    /// SerializesType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class SerializerAttribute : Attribute
    {
        internal Type SerializesType;

        public SerializerAttribute(Type serializesType)
        {
            SerializesType = serializesType;
        }
    }
}
