// Stand-in for Unity IAP's failure reasons (UnityEngine.Purchasing).
namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason { PurchasingUnavailable }

    public enum PurchaseFailureReason { PaymentDeclined }
}
