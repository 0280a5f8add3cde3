/*
 * Connects the game's payment flow to ElevateSDK: Init registers four static callbacks, and
 * purchases and ownership queries report back through them, not through return values. A
 * successful purchase stores the order number in PlayerPrefs, marks the game as paid and loads
 * level -1. A successful query for GOODS_NUMBER also marks it paid. The level getters and setters
 * only return or ignore their argument.
 */
using UnityEngine;

// Only usable in Android builds
public class ElevateHandler {
	public const string APP_ID = "YOUR_APP_ID";
	public const string GOODS_NUMBER = "YOUR_GOODS_NUMBER";

	private const string ORDER_NO_KEY = "ORDER_NO_KEY";

	/// <summary>
	/// Must run before GetPaid or Pay, which use ElevateSDK.Instance.
	/// </summary>
	public static void Init() {
		ElevateSDK.Init();
		uiController.AppendDebugText("Elevate SDK initialized");
		ElevateSDK.Instance.LoginSuccessCallback += LoginSuccessCallback;
		ElevateSDK.Instance.PurchaseSuccessCallback += PurchaseSuccessCallback;
		ElevateSDK.Instance.QueryByGoodsNoCallback += QueryByGoodsNoCallback;
		ElevateSDK.Instance.PurchaseFailureCallback += PurchaseFailureCallback;
	}
	
	public static int GetCurrentLevel(int defaultValue) {
		return defaultValue;
	}

	public static void SetCurrentLevel(int currentLevel) {
	}

	public static int GetMaxLevel(int defaultValue) {
		return defaultValue;
	}

	public static void SetMaxLevel(int maxLevel) {
	}

	public static bool GetPaid(bool defaultValue) {
		// The answer arrives later in QueryByGoodsNoCallback, so the caller gets defaultValue now.
		ElevateSDK.Instance.QueryByGoodsNo(GOODS_NUMBER);
		return defaultValue;
	}

	public static void Pay() {
		uiController.AppendDebugText("Payment started!");
		ElevateSDK.Instance.Purchase(GOODS_NUMBER, 1);
	}

	static void LoginSuccessCallback() {
		uiController.AppendDebugText("Login success!");
		ElevateSDK.Instance.QueryByGoodsNo(GOODS_NUMBER);
	}

	static void PurchaseSuccessCallback(string orderNo) {
		uiController.AppendDebugText("Purchase success! Order number: " + orderNo);
		PlayerPrefs.SetString(ORDER_NO_KEY, orderNo);
		GlobalController.SetPaid(true);
		GlobalController.LoadLevel(-1);
	}

	static void PurchaseFailureCallback(string orderNo) {
		uiController.AppendDebugText("Purchase failure! Order number: " + orderNo);
	}

	static void QueryByGoodsNoCallback(bool state, string goodsNo) {
		uiController.AppendDebugText("Query by goods number: " + goodsNo + " - " + state);
		// A false state or another goods number leaves the paid flag untouched.
		if (state == true && goodsNo == GOODS_NUMBER) {
			GlobalController.SetPaid(state);
		}
	}
}
