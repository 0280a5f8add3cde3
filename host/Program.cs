// The host example: does the engine's part for the game. It loads scene 0, runs frames and reads
// input lines from standard input, then prints what the screen would show after each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    const float FRAME = 1 / 30f;

    public static void Main()
    {
        // What shows while a scene loads, then the scene's objects.
        EngineDriver.sceneBuilder = i => { Console.WriteLine("  loading: " + Screen()); Scenes.Build(i); };
        Scenes.Build(0);
        EngineDriver.Frame(FRAME);
        Console.WriteLine(Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            try { Run(words); }
            catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
            Console.WriteLine("> " + line + "\n" + Screen());
        }
        EngineDriver.ApplicationQuit();
    }

    // frames N | click X Y | drag X1 Y1 X2 Y2 | key NAME | button HANDLER [ARG]
    public static void Run(string[] words)
    {
        float[] n = words.Skip(1).Select(w => float.TryParse(w, out float f) ? f : 0).ToArray();
        switch (words[0])
        {
            case "frames": EngineDriver.Frames((int)n[0], FRAME); break;
            case "click": Drag(n[0], n[1], n[0], n[1]); break;
            case "drag": Drag(n[0], n[1], n[2], n[3]); break;
            case "key":
                KeyCode key = Enum.Parse<KeyCode>(words[1]);
                EngineDriver.SetKey(key, true);
                EngineDriver.Frame(FRAME);
                EngineDriver.SetKey(key, false);
                EngineDriver.Frame(FRAME);
                break;
            case "button": Button(words[1], words.Skip(2).FirstOrDefault()); break;
            default: throw new ArgumentException("unknown command " + words[0]);
        }
    }

    static void Drag(float x1, float y1, float x2, float y2)
    {
        const int steps = 10;
        for (int i = 0; i <= steps; i++)
        {
            EngineDriver.SetMouse(new Vector3(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps, 0), true);
            EngineDriver.Frame(FRAME);
        }
        EngineDriver.SetMouse(new Vector3(x2, y2, 0), false);
        EngineDriver.Frame(FRAME);
    }

    // Calls the public handler a button in the scene would call; a settings toggle is selected first.
    public static void Button(string handler, string arg = null)
    {
        uiController ui = Scenes.ui;
        Dictionary<string, GameObject> toggles = new Dictionary<string, GameObject> {
            { "ToggleMusicEnabled", ui.musicToggle }, { "ToggleSFXEnabled", ui.sfxToggle },
            { "TogglePerformance", ui.powerSettingsToggle }, { "ToggleAutoSkipCutscenes", ui.autoSkipCutscenesToggle } };
        if (toggles.TryGetValue(handler, out GameObject toggle)) ui.eventSystem.SetSelectedGameObject(toggle);
        foreach (MonoBehaviour target in EngineDriver.FindAll<MonoBehaviour>().Where(m => m.isActiveAndEnabled))
        {
            MethodInfo method = target.GetType().GetMethod(handler, BindingFlags.Public | BindingFlags.Instance);
            if (method == null) continue;
            object[] args = method.GetParameters().Select(p => arg == null ? p.DefaultValue : Convert.ChangeType(arg, p.ParameterType)).ToArray();
            method.Invoke(target, args);
            EngineDriver.Frame(FRAME);
            return;
        }
        throw new ArgumentException("no button calls " + handler);
    }

    // A group shows when it and the enclosing groups it does not ignore have some alpha.
    static bool Visible(CanvasGroup group)
    {
        if (group.alpha <= 0) return false;
        Transform parent = group.transform.parent;
        CanvasGroup outer = parent && !group.ignoreParentGroups ? parent.GetComponentInParent<CanvasGroup>() : null;
        return !outer || Visible(outer);
    }

    // What the screen would show: the scene, the visible groups with their texts, the debug text, the player's node.
    public static string Screen()
    {
        List<string> groups = new List<string>();
        foreach (CanvasGroup group in EngineDriver.FindAll<CanvasGroup>())
        {
            if (!group.gameObject.activeInHierarchy || !Visible(group)) continue;
            IEnumerable<string> texts = group.GetComponentsInChildren<Text>()
                .Where(t => t.text != "" && t.GetComponentInParent<CanvasGroup>() == group).Select(t => "\"" + t.text + "\"");
            groups.Add(string.Join(" ", new[] { group.name }.Concat(texts)));
        }
        // The debug text on the overlay canvas, a quoted text a line.
        Text debug = Scenes.ui ? Scenes.ui.debugText : null;
        if (debug && debug.text != "")
            groups.Add(string.Join(" ", new[] { debug.name }.Concat(debug.text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(t => "\"" + t + "\""))));
        Node node = Player.GetPlayer() ? Player.GetCurrentNode() : null;
        return "scene " + EngineDriver.activeScene + " | " + string.Join(", ", groups) + (node ? " | player on " + node.name : "");
    }
}
