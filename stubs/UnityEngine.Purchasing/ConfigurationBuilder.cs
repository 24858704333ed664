// Stand-in for UnityEngine.Purchasing.ConfigurationBuilder (Unity IAP): collects the products to initialise with.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ConfigurationBuilder
    {
        internal List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return AddProduct(id, type, null);
        }

        // The store-specific id is the one given for Google Play, else the product id.
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeSpecificId;
            if (storeIDs == null || !storeIDs.idByStore.TryGetValue(StoreStandIn.StoreName, out storeSpecificId))
            {
                storeSpecificId = id;
            }
            products.Add(new ProductDefinition(id, storeSpecificId, type));
            return this;
        }
    }
}
