// Stand-in for UnityEngine.AndroidJavaClass (Unity engine): see AndroidJavaObject; calls are only recorded.
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, false) { }
    }
}
