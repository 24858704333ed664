using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// JsonFx converter that writes a Vector3 as {"x","y","z"} and reads it back from that form.
/// </summary>
public class VectorConverter : JsonConverter
{
    public override bool CanConvert(Type t)
    {
        return t == typeof(Vector3);
    }

    public override Dictionary<string, object> WriteJson(Type type, object value)
    {
        Vector3 v = (Vector3)value;
        return new Dictionary<string, object>() { { "x", v.x }, { "y", v.y }, { "z", v.z } };
    }

    public override object ReadJson(Type type, Dictionary<string, object> value)
    {
        return new Vector3(Convert.ToSingle(value["x"]), Convert.ToSingle(value["y"]), Convert.ToSingle(value["z"]));
    }
}
