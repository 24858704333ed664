// Stand-in for Facebook.Unity.IResult (Facebook SDK for Unity).
using System.Collections.Generic;

namespace Facebook.Unity
{
    public interface IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
    }
}
