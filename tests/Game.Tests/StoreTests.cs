/*
 * Checks the purchase and save side of the game: the unlocked level and paid flag surviving a
 * simulated restart, the debug purchase handlers and the text they write, store receipt parsing,
 * the post-effect material cache, and loading level text into per-language tables. Tests that set
 * the paid flag or a store receipt undo it in a finally block, so later tests in the shared
 * collection start unpaid whatever happens in between.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

/// <summary>
/// Sharing the "Game" collection keeps xUnit from running these tests in parallel with the others
/// in it, which matters because they all change static state such as GlobalController.paid and
/// PlayerPrefs.
/// </summary>
[Collection("Game")]
public class StoreTests : GameTest
{
    /// <summary>
    /// purchaseTime here is larger than int.MaxValue (2147483647), so H3 also checks that the field
    /// is read as a 64-bit number; H2 hands the same string to the store as its receipt.
    /// </summary>
    const string GoogleReceipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"GPA.1\",\"Payload\":{\"signature\":\"sig\",\"json\":{\"orderId\":\"GPA.1\",\"productId\":\"full_game\",\"purchaseTime\":1545229112734,\"purchaseState\":0,\"autoRenewing\":false}}}";

    [Fact]
    public void H1_StorageBackends()
    {
        // Building scene 0 and running a frame lets the start scene finish its first update before
        // a level is loaded by hand.
        Scenes.Build(0);
        Frames(1);
        // Scene 9 starts (as its GameController would tell) and the paywall marks the game paid.
        EngineDriver.sceneBuilder = i => { };
        GlobalController.LoadSceneManual(9);
        Frames(1);
        // Starting the level is what records 9 as the current and the unlocked level; the
        // assertions after the restart expect 9 for both.
        GlobalController.HandleLevelStart();
        GlobalController.SetPaid(true);
        // The finally clears the paid flag even if an assertion fails, so no other test starts as
        // paid.
        try
        {
            // A restart: everything goes, and the saved prefs are read back from the save folder.
            EngineDriver.Reset(saveFolder);
            // Zeroing the in-memory values first shows that the 9s and the paid flag asserted next
            // are read back from storage during Build, not left over from before the reset.
            GlobalController.currentLevel = GlobalController.maxLevel = 0;
            GlobalController.paid = false;
            Scenes.Build(0);
            Assert.Equal(9, GlobalController.currentLevel);
            Assert.Equal(9, GlobalController.maxLevel);
            Assert.True(GlobalController.paid);
            // The unlocked level is also kept under its own prefs key.
            Assert.Equal(9, PlayerPrefs.GetInt(GlobalController.UNLOCKED_LEVEL_KEY));
        }
        finally { GlobalController.SetPaid(false); }
    }

    [Fact]
    public void H2_Purchases()
    {
        Scenes.Build(0);
        Frames(1);
        FeatureFlags.DEBUG = true;
        // A nullable bool keeps "no callback ran" (null) apart from the failure callback (false);
        // xUnit's Assert.False fails on null, so the purchase must actually report failure.
        bool? bought = null;
        Purchaser.Buy(() => bought = true, () => bought = false);
        Assert.False(bought);
        bool failed = false;
        // The success callback fails the test if it runs; with no receipt set, only the failure
        // callback may run.
        Purchaser.GetAppReceipt(r => Assert.Fail("receipt"), () => failed = true);
        Assert.True(failed);

        // A failed purchase lets the player try again.
        IosAccountHandler.Pay();
        IosAccountHandler.Pay();
        // Two calls give two lines, so the first Pay did not block the second.
        Assert.Equal("Payment started!\nPayment started!\n", Scenes.ui.debugText.text);
        Assert.False(GooglePlayGamesHandler.GetPaid(false));
        // GetPaid replaces the debug text rather than appending: the two payment lines are gone.
        Assert.Equal("App Receipt Failed!", Scenes.ui.debugText.text);

        ElevateHandler.Init();
        ElevateHandler.Pay();
        Assert.False(ElevateHandler.GetPaid(false));
        // EndsWith is used because this handler appends to the text left by the earlier steps; the
        // order number is empty and the goods query reports False.
        Assert.EndsWith("Purchase failure! Order number: \nQuery by goods number: YOUR_GOODS_NUMBER - False\n", Scenes.ui.debugText.text);
        // After every failed path the game is still unpaid, and one more frame leaves the start
        // scene (index 0) active.
        Assert.False(GlobalController.paid);
        Frames(1);
        Assert.Equal(0, EngineDriver.activeScene);
    }

    [Fact]
    public void H2_ReceiptFromStoreMarksPaidAndStopsPaying()
    {
        Scenes.Build(0);
        Frames(1);
        FeatureFlags.DEBUG = true;
        // With a receipt in the store, GetPaid takes its success path.
        AppStore.receipt = GoogleReceipt;
        try
        {
            GooglePlayGamesHandler.GetPaid(false);
            Assert.True(GlobalController.paid);
            // The paid state reaches storage as well as the in-memory flag.
            Assert.True(StorageController.GetPaid(false));
            Assert.Equal("App Receipt:\n" + GoogleReceipt, Scenes.ui.debugText.text);
            GooglePlayGamesHandler.Pay();
            // Once paid, Pay starts nothing: the debug text keeps the receipt message and gains no
            // "Payment started!" line.
            Assert.Equal("App Receipt:\n" + GoogleReceipt, Scenes.ui.debugText.text);
        }
        finally
        {
            AppStore.receipt = null;
            GlobalController.SetPaid(false);
        }
    }

    [Fact]
    public void H3_Receipts()
    {
        // The receipt has an extra key and lacks several fields; parsing must not throw on the
        // extra key and must leave missing strings null.
        JsonLoader.IosAppReceipt ios = JsonLoader.ParseIosAppReceipt("{\"Store\":\"AppleAppStore\",\"TransactionID\":\"1000\",\"Extra\":1,\"Payload\":{\"bundle_id\":\"com.example\",\"in_app\":[{\"quantity\":1,\"product_id\":\"full_game\",\"web_order_line_item_id\":7}]}}");
        Assert.Equal("AppleAppStore", ios.Store);
        Assert.Equal("1000", ios.TransactionID);
        Assert.Equal("com.example", ios.Payload.bundle_id);
        Assert.Equal("full_game", ios.Payload.in_app[0].product_id);
        Assert.Equal(7, ios.Payload.in_app[0].web_order_line_item_id);
        Assert.Null(ios.Payload.in_app[0].transaction_id);
        Assert.Null(ios.Payload.expiration_date);

        // The nested json object is read as an object; purchaseToken, absent from the constant,
        // stays null.
        JsonLoader.GoogleAppReceipt google = JsonLoader.ParseGoogleAppReceipt(GoogleReceipt);
        Assert.Equal("sig", google.Payload.signature);
        Assert.Equal("full_game", google.Payload.json.productId);
        Assert.Equal(1545229112734, google.Payload.json.purchaseTime);
        Assert.Null(google.Payload.json.purchaseToken);
    }

    [Fact]
    public void H4_MaterialFactory()
    {
        // Creating a shader with this name is enough for the factory's lookup by name to find it.
        new Shader { name = "Hidden/Post FX/Ghost" };
        MaterialFactory factory = new MaterialFactory();
        Material material = factory.Get("Hidden/Post FX/Ghost");
        // From this shader path the factory names its material "PostFX - Ghost" and hides it from
        // the scene and from saving.
        Assert.Equal("PostFX - Ghost", material.name);
        Assert.Equal(HideFlags.HideAndDontSave, material.hideFlags);
        // A second Get with the same name returns the cached material, not a new one.
        Assert.Same(material, factory.Get("Hidden/Post FX/Ghost"));
        factory.Dispose();
        Frames(1);
        // Dispose destroys the cached material; after a frame the old reference compares equal to
        // null under Unity's overloaded ==, and Get then builds a fresh material.
        Assert.True(material == null);
        Assert.NotSame(material, factory.Get("Hidden/Post FX/Ghost"));
    }

    [Fact]
    public void H4_UnknownShaderThrows()
    {
        // An unknown shader name throws instead of returning null.
        Assert.Throws<ArgumentException>(() => new MaterialFactory().Get("Hidden/Post FX/Missing"));
    }

    [Fact]
    public void A2_LevelDataIntoLanguageTables()
    {
        string tr = "[{\"language\":\"English\",\"value\":\"E\"},{\"language\":\"French\",\"value\":\"F\"}]";
        // The same two-language list is nested as world name, level name, loading tip and the
        // "Skip" additional text, and each becomes a language-to-text dictionary.
        string json = "{\"levelData\":[{\"worldName\":" + tr + ",\"offset\":2,\"levelNames\":[{\"names\":" + tr + "}]}],\"loadingTips\":[{\"tips\":" + tr + "}],\"additionalText\":[{\"key\":\"Skip\",\"value\":" + tr + "}]}";
        JsonLoader.GameData data = JsonLoader.LoadLevelData(json);
        Assert.Equal("F", data.levelData[0].worldNameDict["French"]);
        Assert.Equal(2, data.levelData[0].offset);
        Assert.Equal("E", data.levelData[0].levelNameDicts[0]["English"]);
        Assert.Equal("F", data.loadingTipDicts[0]["French"]);
        Assert.Equal("E", data.additionalTextDicts["Skip"]["English"]);
        // Renaming French to English gives two entries for one language, which makes the loader
        // throw ArgumentException.
        Assert.Throws<ArgumentException>(() => JsonLoader.LoadLevelData(json.Replace("French", "English")));

        string file = Path.Combine(Application.streamingAssetsPath, "levelData.json");
        TextWriter error = Console.Error;
        StringWriter log = new StringWriter();
        // Moving the real file away forces the parameterless loader down its missing-file path,
        // and stderr is redirected to capture its message.
        File.Move(file, file + ".moved");
        try
        {
            Console.SetError(log);
            data = JsonLoader.LoadLevelData();
        }
        finally
        {
            // Stderr and the file are restored before any assertion, so a failing check cannot
            // leave the data file missing for later tests.
            Console.SetError(error);
            File.Move(file + ".moved", file);
        }
        // A missing file gives data with null levelData and a logged error rather than an
        // exception; once restored, the file loads again.
        Assert.Null(data.levelData);
        Assert.Contains("Cannot load game data!", log.ToString());
        Assert.NotNull(JsonLoader.LoadLevelData().levelData);
    }
}
