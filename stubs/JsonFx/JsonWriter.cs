// Stand-in for Pathfinding.Serialization.JsonFx.JsonWriter (JsonFx as shipped with A* Pathfinding): writes JSON into the builder through Json.NET.
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx
{
    public class JsonWriter
    {
        readonly StringBuilder output;
        readonly JsonWriterSettings settings;

        public JsonWriter(StringBuilder output, JsonWriterSettings settings)
        {
            this.output = output;
            this.settings = settings;
        }

        public void Write(object value)
        {
            JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                Formatting = settings.PrettyPrint ? Formatting.Indented : Formatting.None,
                Converters = settings.converters
            });
            using (StringWriter writer = new StringWriter(output))
            {
                serializer.Serialize(writer, value);
            }
        }
    }
}
