// Stand-in for UnityEngine.Purchasing.StandardPurchasingModule (Unity IAP): the store module; here the billing stand-in behind it is Google Play's.
namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return s_Instance;
        }
    }
}
