// Stand-in for UnityEngine.Purchasing.ProductDefinition (Unity IAP).
namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Equality is by reference here; Unity's compares ids.
    /// </summary>
    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }

        public string storeSpecificId { get; private set; }

        public ProductType type { get; private set; }
    }
}
