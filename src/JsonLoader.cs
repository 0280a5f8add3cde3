/*
 * Reads the game's localised text from a JSON file in StreamingAssets with JsonUtility. It then
 * copies each array of language/value pairs into dictionaries keyed by language, since JsonUtility
 * fills arrays but not Dictionary fields. The path overload reads the file and passes the text to
 * the string overload, which parses and converts in one step. The same class maps store purchase
 * receipt JSON onto plain structs.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class JsonLoader : MonoBehaviour {

    static string LEVEL_DATA_JSON = "levelData.json";

    #region parsing

    [System.Serializable]
    public struct TranslatedString {
        public string language;
        public string value;
    }
       
    [System.Serializable]
    public class LevelData {
        public TranslatedString[] worldName;
        /// <summary>
        /// Not filled by parsing; ConvertToDicts builds it with one entry per language.
        /// </summary>
        public Dictionary<string, string> worldNameDict;

        public byte offset;

        public levelName[] levelNames; //need to show e.g. from level 1 to 4 - so offset is the difference between 'levelIndex' in code and whats displayed on UI
        /// <summary>
        /// Runs parallel to levelNames: levelNameDicts[i] maps each language to the name of level
        /// i.
        /// </summary>
        public Dictionary<string, string>[] levelNameDicts;

        /// <summary>
        /// Add throws an ArgumentException if the same language appears twice in one list.
        /// </summary>
        public void ConvertToDicts() {
            worldNameDict = new Dictionary<string, string>();
            for (int b = 0; b < worldName.Length; b++) {
                worldNameDict.Add(worldName[b].language, worldName[b].value);
            }

            levelNameDicts = new Dictionary<string, string>[levelNames.Length];
            for (int i = 0; i < levelNames.Length; i++) {
                levelNameDicts[i] = new Dictionary<string, string>();
                for (int o = 0; o < levelNames[i].names.Length; o++) {
                    levelNameDicts[i].Add(levelNames[i].names[o].language, levelNames[i].names[o].value);
                }
            }
        }
    }

    [System.Serializable]
    public struct levelName {
        public TranslatedString[] names;
    }

    [System.Serializable]
    public struct loadingTip {
        public TranslatedString[] tips;
    }

    [System.Serializable]
    public class TranslationData {
    }

    [System.Serializable]
    public struct KeyValuePair {
        public string key;
        public TranslatedString[] value;
    }

    [System.Serializable]
    public class GameData {
        public LevelData[] levelData;

        public loadingTip[] loadingTips;
        /// <summary>
        /// One dictionary per tip, indexed like loadingTips.
        /// </summary>
        public Dictionary<string, string>[] loadingTipDicts;

        public KeyValuePair[] additionalText;
        /// <summary>
        /// The outer key is the text key and the inner dictionary maps language to value; a
        /// repeated text key throws on Add.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> additionalTextDicts;

        /// <summary>
        /// Converts every world first, then the tips, then the additional text; each dictionary is
        /// rebuilt, so calling this again replaces earlier results.
        /// </summary>
        public void ConvertToDicts() {
            for (int w = 0; w < levelData.Length; w++) {
                levelData[w].ConvertToDicts();
            }

            loadingTipDicts = new Dictionary<string, string>[loadingTips.Length];
            for (int t = 0; t < loadingTips.Length; t++) {
                loadingTipDicts[t] = new Dictionary<string, string>();
                for (int u = 0; u < loadingTips[t].tips.Length; u++) {
                    loadingTipDicts[t].Add(loadingTips[t].tips[u].language, loadingTips[t].tips[u].value);
                }
            }

            additionalTextDicts = new Dictionary<string, Dictionary<string, string>>();
            for (int v = 0; v < additionalText.Length; v++) {
                additionalTextDicts.Add(additionalText[v].key, new Dictionary<string, string>());
                for (int w = 0; w < additionalText[v].value.Length; w++) {
                    additionalTextDicts[additionalText[v].key].Add(additionalText[v].value[w].language, additionalText[v].value[w].value);
                }
            }
        }
    }
    #endregion

    #region load

    public static GameData LoadLevelData() {
        string filePath = Path.Combine(Application.streamingAssetsPath, LEVEL_DATA_JSON);
        // If the file is missing, the error is logged and this empty, unconverted GameData is
        // returned, with its arrays and dictionaries still null.
        GameData data = new GameData();
        if (File.Exists(filePath)) {
            data = LoadLevelData(File.ReadAllText(filePath));
        }
        else {
            Debug.LogError("Cannot load game data!");
        }
        return data;
    }

    public static GameData LoadLevelData(string levelDataJson) {
        // Malformed JSON makes FromJson throw, and the exception reaches the caller.
        GameData loadedData = JsonUtility.FromJson<GameData>(levelDataJson);
        loadedData.ConvertToDicts();
        return loadedData;
    }
    #endregion

    #region purchaseReceipts

    /// <summary>
    /// JsonUtility matches fields to JSON keys by exact name, so these keep the store's snake_case
    /// and capitalised spellings; keys with no matching field are skipped.
    /// </summary>
    [System.Serializable]
    public struct InAppPurchaseReceipt {
        public int quantity;
        public string product_id;
        public string transaction_id;
        public string original_transaction_id;
        public string purchase_date;
        public string original_purchase_date;
        public string app_item_id;
        public string version_external_identifier;
        public int web_order_line_item_id;
    }

    [System.Serializable]
    public struct IosAppReceiptPayload {
        public string bundle_id;
        public string application_version;
        public InAppPurchaseReceipt[] in_app;
        public string original_application_version;
        public string receipt_creation_date;
        public string expiration_date;
    }

    [System.Serializable]
    public struct IosAppReceipt {
        public string Store;
        public string TransactionID;
        public IosAppReceiptPayload Payload;
    }

    [System.Serializable]
    public struct GoogleInAppPurchaseData {
        public bool autoRenewing;
        public string orderId;
        public string packageName;
        public string productId;
        public long purchaseTime;
        public byte purchaseState;
        public string purchaseToken;
    }

    [System.Serializable]
    public struct GoogleAppReceiptPayload {
        public string signature;
        public GoogleInAppPurchaseData json;
    }

    [System.Serializable]
    public struct GoogleAppReceipt {
        public string Store;
        public string TransactionID;
        public GoogleAppReceiptPayload Payload;
    }

    /// <summary>
    /// Fields whose keys are absent keep their default values, so a receipt from another store
    /// parses without error but comes back mostly empty.
    /// </summary>
    public static IosAppReceipt ParseIosAppReceipt(string appReceipt) {
        return JsonUtility.FromJson<IosAppReceipt>(appReceipt);
    }

    public static GoogleAppReceipt ParseGoogleAppReceipt(string appReceipt) {
        return JsonUtility.FromJson<GoogleAppReceipt>(appReceipt);
    }
    #endregion
}
