// Stand-in for UnityEngine.Purchasing.ProductCatalog (Unity IAP): the catalog read from the text resource "IAPProductCatalog" ({"products":[{"id":..,"type":0|1|2,"storeIDs":[{"store":..,"id":..}]}]}); empty without it.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    public class ProductCatalog
    {
        List<ProductCatalogItem> products = new List<ProductCatalogItem>();

        public ICollection<ProductCatalogItem> allProducts
        {
            get { return products; }
        }

        public static ProductCatalog LoadDefaultCatalog()
        {
            ProductCatalog catalog = new ProductCatalog();
            TextAsset asset = Resources.Load<TextAsset>("IAPProductCatalog");
            if (asset == null)
            {
                return catalog;
            }
            JToken products = JObject.Parse(asset.text)["products"];
            if (products == null)
            {
                return catalog;
            }
            foreach (JToken p in products)
            {
                // Only id, type and store ids are read, while Unity's catalog items also carry
                // fields such as a default description and payouts.
                ProductCatalogItem item = new ProductCatalogItem { id = (string)p["id"], type = (ProductType)(int)(p["type"] ?? 0) };
                if (p["storeIDs"] != null)
                {
                    foreach (JToken s in p["storeIDs"])
                    {
                        item.storeIDs.Add(new StoreID((string)s["store"], (string)s["id"]));
                    }
                }
                catalog.products.Add(item);
            }
            return catalog;
        }
    }
}
