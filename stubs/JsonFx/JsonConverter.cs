// Stand-in for Pathfinding.Serialization.JsonFx.JsonConverter (JsonFx as shipped with A* Pathfinding): a type converter to and from a name/value map.
using System;
using System.Collections.Generic;

namespace Pathfinding.Serialization.JsonFx
{
    public abstract class JsonConverter
    {
        public abstract bool CanConvert(Type t);

        public abstract Dictionary<string, object> WriteJson(Type type, object value);

        public abstract object ReadJson(Type type, Dictionary<string, object> value);

        // Runs this converter inside Json.NET, which does the reading and writing here.
        internal class Adapter : Newtonsoft.Json.JsonConverter
        {
            readonly JsonConverter converter;

            public Adapter(JsonConverter converter)
            {
                this.converter = converter;
            }

            public override bool CanConvert(Type objectType)
            {
                return converter.CanConvert(objectType);
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
            {
                serializer.Serialize(writer, converter.WriteJson(value.GetType(), value));
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
            {
                return converter.ReadJson(objectType, serializer.Deserialize<Dictionary<string, object>>(reader));
            }
        }
    }
}
