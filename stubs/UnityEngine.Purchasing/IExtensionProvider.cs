// Stand-in for UnityEngine.Purchasing.IExtensionProvider (Unity IAP).
namespace UnityEngine.Purchasing
{
    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }
}
