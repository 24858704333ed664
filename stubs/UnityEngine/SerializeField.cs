// Stand-in for UnityEngine.SerializeField (Unity engine): marks a non-public field as serialized (used by Instantiate and the serializer fill rule).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
