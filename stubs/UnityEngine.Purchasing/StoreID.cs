// Stand-in for UnityEngine.Purchasing.StoreID (Unity IAP): a product's ID in one store.
namespace UnityEngine.Purchasing
{
    public class StoreID
    {
        public string store;
        public string id;

        public StoreID(string store, string id)
        {
            this.store = store;
            this.id = id;
        }
    }
}
