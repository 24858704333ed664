// Stand-in for Pathfinding.Serialization.JsonFx.JsonReader (JsonFx as shipped with A* Pathfinding): reads the JSON text through Json.NET.
using System;
using Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx
{
    public class JsonReader
    {
        readonly string input;
        readonly JsonReaderSettings settings;

        public JsonReader(string input, JsonReaderSettings settings)
        {
            this.input = input;
            this.settings = settings;
        }

        public object Deserialize(Type type)
        {
            return JsonConvert.DeserializeObject(input, type, new JsonSerializerSettings { Converters = settings.converters });
        }
    }
}
