/*
 * An enum with no named members; default(StartDir) is still 0.
 */
namespace v009_cantseeme
{
    public enum StartDir
    {
    }
}
