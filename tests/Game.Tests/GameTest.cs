using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts a fresh engine with its own save folder; the game's static state is reset the
// way a level end resets it.
public abstract class GameTest : IDisposable
{
    protected readonly string saveFolder = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString());

    protected GameTest()
    {
        EngineDriver.Reset(saveFolder);
        EngineDriver.sceneBuilder = Scenes.Build;
        Node.EndLevel();
        Boundary.EndLevel();
        FeatureFlags.DEBUG = false;
        UnityEngine.Random.InitState(1);
    }

    public void Dispose()
    {
        EngineDriver.Reset(saveFolder);
        if (Directory.Exists(saveFolder)) Directory.Delete(saveFolder, true);
    }

    protected static void Frames(int count) { EngineDriver.Frames(count); }

    // Scene 0 as the game boots, then the loading scene and the level it loads (the current level).
    protected static void BootToLevel()
    {
        Scenes.Build(0);
        Frames(2);
        Scenes.ui.EndSplashScreen();
        Frames(60);
    }

    // Screen pixel of the tile at world (x, z) under the host's level camera.
    protected static Vector3 TilePixel(float x, float z) { return new Vector3(540 + x * 192, 960 + z * 192, 0); }

    protected static void Click(Vector3 pixel)
    {
        EngineDriver.SetMouse(pixel, true);
        Frames(1);
        EngineDriver.SetMouse(pixel, false);
        Frames(1);
    }
}
