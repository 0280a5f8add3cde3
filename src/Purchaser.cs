/*
 * Buys the full game, one non-consumable product, from the app store, and reads back the store's
 * receipt for it.
 */
using System;
using UnityEngine;

public class Purchaser : MonoBehaviour
{
    public const string PRODUCT_ID = "full_game";

    public static void Buy(Action onSuccess, Action onFailure)
    {
        AppStore.Purchase(PRODUCT_ID, onSuccess, onFailure);
    }

    public static void GetAppReceipt(Action<string> onReceipt, Action onFailure)
    {
        AppStore.GetReceipt(PRODUCT_ID, onReceipt, onFailure);
    }
}
