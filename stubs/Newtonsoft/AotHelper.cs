// Stand-in for Newtonsoft.Json.Utilities.AotHelper (Unity's build of Json.NET only): nothing to keep from AOT stripping on .NET.
namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        public static void EnsureDictionary<TKey, TValue>()
        {
        }
    }
}
