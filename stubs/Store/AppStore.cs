// Stands in for the app store's in-app purchase service (Google Play / App Store billing behind
// Unity IAP). It answers unpaid: every purchase fails and there is no receipt.
using System;

public static class AppStore
{
    // The receipt of a bought product; null means unpaid. Only test code sets it.
    public static string receipt;

    public static void Purchase(string productId, Action onSuccess, Action onFailure)
    {
        if (receipt != null) onSuccess(); else onFailure();
    }

    public static void GetReceipt(string productId, Action<string> onReceipt, Action onFailure)
    {
        if (receipt != null) onReceipt(receipt); else onFailure();
    }
}
