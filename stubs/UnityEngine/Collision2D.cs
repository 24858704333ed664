// Stand-in for UnityEngine.Collision2D (Unity engine): no physics, so none is ever made.
namespace UnityEngine
{
    public class Collision2D { }
}
