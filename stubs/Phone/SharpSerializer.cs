// Stand-in for Polenter.Serialization (SharpSerializer): serializes an object graph with its type names, as
// JSON through Newtonsoft.Json. The stream stays open; Deserialize reads one root value and leaves what follows.
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Polenter.Serialization
{
    public enum BinarySerializationMode { SizeOptimized, Burst }

    public class SharpSerializerBinarySettings
    {
        public SharpSerializerBinarySettings(BinarySerializationMode mode) { }
    }

    public class SharpSerializer
    {
        static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });

        public SharpSerializer(SharpSerializerBinarySettings settings) { }

        public void Serialize(object data, Stream stream)
        {
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            {
                Json.Serialize(writer, data, typeof(object));
            }
        }

        public object Deserialize(Stream stream)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream, Encoding.UTF8, false, 1024, true)))
            {
                return Json.Deserialize(reader);
            }
        }
    }
}
