// Stand-in for Pathfinding.Serialization.JsonFx.JsonWriterSettings (JsonFx as shipped with A* Pathfinding).
using System.Collections.Generic;

namespace Pathfinding.Serialization.JsonFx
{
    public class JsonWriterSettings
    {
        internal List<Newtonsoft.Json.JsonConverter> converters = new List<Newtonsoft.Json.JsonConverter>();

        public bool PrettyPrint { get; set; }

        public void AddTypeConverter(JsonConverter converter)
        {
            converters.Add(new JsonConverter.Adapter(converter));
        }
    }
}
