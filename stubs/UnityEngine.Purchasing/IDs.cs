// Stand-in for UnityEngine.Purchasing.IDs (Unity IAP): a product's ID per store.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class IDs
    {
        internal Dictionary<string, string> idByStore = new Dictionary<string, string>();

        public IDs Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                idByStore[store] = id;
            }
            return this;
        }
    }
}
