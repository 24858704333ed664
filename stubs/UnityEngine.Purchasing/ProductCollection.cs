// Stand-in for UnityEngine.Purchasing.ProductCollection (Unity IAP).
namespace UnityEngine.Purchasing
{
    public class ProductCollection
    {
        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product[] all { get; private set; }

        // Null if no product has this id.
        public Product WithID(string id)
        {
            foreach (Product product in all)
            {
                if (product.definition.id == id)
                {
                    return product;
                }
            }
            return null;
        }
    }
}
