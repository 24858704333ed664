// Stand-in for UnityEngine.HideInInspector (Unity engine): inspector-only, no effect here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }
}
