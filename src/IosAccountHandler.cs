/*
 * iOS payment handler. GetPaid and Pay report through Purchaser callbacks that call
 * GlobalController.SetPaid, so return values carry only the default. canPay stays false while a
 * purchase runs or once a valid receipt was seen, and a failed purchase sets it back to true.
 */
using UnityEngine;

// Only usable in iOS builds
public class IosAccountHandler {
	private static bool canPay = true;

	public static void Init() {
		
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

	static bool AppReceiptValid(JsonLoader.IosAppReceipt receipt) {
		return true;
	}

	public static bool GetPaid(bool defaultValue) {
		Purchaser.GetAppReceipt(delegate(string receipt) {
			uiController.SetDebugText("App Receipt:\n" + receipt);
			JsonLoader.IosAppReceipt appReceipt = JsonLoader.ParseIosAppReceipt(receipt);
			if (AppReceiptValid(appReceipt)) {
				GlobalController.SetPaid(true);
				canPay = false;
			} else {
				GlobalController.SetPaid(false);
			}
		}, delegate() {
			uiController.SetDebugText("App Receipt Failed!");
			GlobalController.SetPaid(false);
		});
		// The caller gets defaultValue at once; the receipt result comes later through SetPaid.
		return defaultValue;
	}

	public static void Pay() {
		if (canPay) {
			uiController.AppendDebugText("Payment started!");
			canPay = false;
			Purchaser.Buy(delegate() {
				GlobalController.SetPaid(true);
				GlobalController.LoadLevel(-1);
			}, delegate() {
				canPay = true;
				GlobalController.SetPaid(false);
			});
		}
	}
}
