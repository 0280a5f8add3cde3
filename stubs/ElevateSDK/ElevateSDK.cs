// Stands in for the Elevate sign-in and billing SDK (Android). Nothing is ever bought: a query
// reports the goods as not bought and every purchase fails.
using System;

public class ElevateSDK
{
    public static ElevateSDK Instance { get; private set; }

    public event Action LoginSuccessCallback;
    public event Action<string> PurchaseSuccessCallback;
    public event Action<string> PurchaseFailureCallback;
    public event Action<bool, string> QueryByGoodsNoCallback;

    public static void Init()
    {
        if (Instance == null)
            Instance = new ElevateSDK();
    }

    public void QueryByGoodsNo(string goodsNo)
    {
        if (QueryByGoodsNoCallback != null)
            QueryByGoodsNoCallback(false, goodsNo);
    }

    public void Purchase(string goodsNo, int count)
    {
        if (PurchaseFailureCallback != null)
            PurchaseFailureCallback("");
    }
}
