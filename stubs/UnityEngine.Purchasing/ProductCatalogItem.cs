// Stand-in for UnityEngine.Purchasing.ProductCatalogItem (Unity IAP): a product of the catalog.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ProductCatalogItem
    {
        public string id;
        public ProductType type;

        internal List<StoreID> storeIDs = new List<StoreID>();

        public ICollection<StoreID> allStoreIDs
        {
            get { return storeIDs; }
        }
    }
}
