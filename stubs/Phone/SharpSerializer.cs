// Stand-in for Polenter.Serialization (SharpSerializer): serializes an object graph with its type names, as
// JSON through Newtonsoft.Json; the settings' type name converter names each type and finds it again. The stream
// stays open; Deserialize reads one root value and leaves what follows.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Polenter.Serialization.Advanced;
using Polenter.Serialization.Advanced.Serializing;

namespace Polenter.Serialization
{
    public enum BinarySerializationMode { SizeOptimized, Burst }

    public class SharpSerializerBinarySettings
    {
        /// <summary>
        /// The mode is ignored and the output is JSON text with type names, whereas SharpSerializer
        /// with binary settings writes its own binary format.
        /// </summary>
        public SharpSerializerBinarySettings(BinarySerializationMode mode) { }
        public AdvancedSharpSerializerBinarySettings AdvancedSettings { get; } = new AdvancedSharpSerializerBinarySettings();
    }

    public class SharpSerializer
    {
        readonly JsonSerializer json;

        public SharpSerializer(SharpSerializerBinarySettings settings)
        {
            json = JsonSerializer.Create(new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new Binder(settings.AdvancedSettings.TypeNameConverter) });
        }

        public void Serialize(object data, Stream stream)
        {
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            {
                json.Serialize(writer, data, typeof(object));
            }
        }

        public object Deserialize(Stream stream)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream, Encoding.UTF8, false, 1024, true)))
            {
                return json.Deserialize(reader);
            }
        }

        class Binder : ISerializationBinder
        {
            readonly ITypeNameConverter converter;

            public Binder(ITypeNameConverter converter) { this.converter = converter; }

            public void BindToName(Type type, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = converter.ConvertToTypeName(type);
            }

            public Type BindToType(string assemblyName, string typeName) { return converter.ConvertToType(typeName + ", " + assemblyName); }
        }
    }
}

namespace Polenter.Serialization.Advanced.Serializing
{
    public interface ITypeNameConverter
    {
        string ConvertToTypeName(Type type);
        Type ConvertToType(string typeName);
    }
}

namespace Polenter.Serialization.Advanced
{
    public class AdvancedSharpSerializerBinarySettings
    {
        public ITypeNameConverter TypeNameConverter { get; set; } = new TypeNameConverter();
    }

    // Names a type by its assembly-qualified name and finds it again among the loaded assemblies.
    public class TypeNameConverter : ITypeNameConverter
    {
        public string ConvertToTypeName(Type type) { return type.AssemblyQualifiedName; }

        public Type ConvertToType(string typeName)
        {
            return Type.GetType(typeName, name => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name), null);
        }
    }
}
