// Stands in for the Unity engine: the few members only the host example and the tests use, to do
// the engine's part (run frames, set mouse, keys and screen, say what a scene index builds, raise
// pause and quit, start afresh).
using System;
using System.Linq;

namespace UnityEngine
{
    public static class EngineDriver
    {
        // Builds the objects of a scene once SceneManager has loaded it.
        public static Action<int> sceneBuilder;

        public static int activeScene { get { return Engine.activeScene; } }

        // Every live component of type T, in creation order, active or not.
        public static T[] FindAll<T>() { return Engine.objects.SelectMany(o => o.components).OfType<T>().ToArray(); }

        public static void Frame(float deltaTime = 1 / 30f) { Engine.Frame(deltaTime); }

        public static void Frames(int count, float deltaTime = 1 / 30f) { for (int i = 0; i < count; i++) Engine.Frame(deltaTime); }

        public static void SetMouse(Vector3 position, bool held) { Input.mouse = position; Input.held = held; }

        public static void SetKey(KeyCode key, bool held) { if (held) Input.keys.Add(key); else Input.keys.Remove(key); }

        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        public static void ApplicationPause(bool paused) { Raise("OnApplicationPause", paused); }

        public static void ApplicationQuit() { Raise("OnApplicationQuit"); }

        static void Raise(string message, params object[] args)
        {
            foreach (GameObject go in Engine.objects.ToArray())
                foreach (Component c in go.components.ToArray()) Engine.Send(c, message, args);
        }

        // Destroys every object and resets the clock, input and screen; saved data goes to dataPath.
        public static void Reset(string dataPath, int scene = 0)
        {
            foreach (GameObject go in Engine.objects.Where(o => !o.transform.parent).ToArray()) Engine.DestroyNow(go);
            Engine.destroyQueue.Clear();
            Shader.loaded.Clear();
            Engine.hovered = Engine.pressed = null;
            Engine.activeScene = scene;
            Engine.sceneToLoad = -1;
            Time.timeScale = 1;
            Time.deltaTime = Time.timeSinceLevelLoad = Time.clock = 0;
            Input.mouse = Vector3.zero;
            Input.held = Input.wasHeld = false;
            Input.keys.Clear();
            Input.keysBefore.Clear();
            SetScreen(1080, 1920);
            Application.persistentDataPath = dataPath;
            PlayerPrefs.Reload();
        }
    }
}
