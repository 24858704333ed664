// Stand-in for Pathfinding.Serialization.JsonFx.JsonReaderSettings (JsonFx as shipped with A* Pathfinding).
using System.Collections.Generic;

namespace Pathfinding.Serialization.JsonFx
{
    public class JsonReaderSettings
    {
        internal List<Newtonsoft.Json.JsonConverter> converters = new List<Newtonsoft.Json.JsonConverter>();

        public void AddTypeConverter(JsonConverter converter)
        {
            converters.Add(new JsonConverter.Adapter(converter));
        }
    }
}
