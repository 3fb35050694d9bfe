// Does what Unity does for the two scenes: builds the objects the scene file would hold, then
// drives frames. "game": a GameObject "GameManager" with EnterGame. "mapedit": a GameObject with
// MapEditMain and MyAStar.
//
// Usage: mono Host.exe game|mapedit [name=value ...]
//   name=value sets an inspector field of EnterGame (webIP, webPort, isHttps, UpdateMode, WebUrl, ...)
//   or an engine setting of Application or Screen (dataPath, persistentDataPath, version,
//   internetReachability, width, height); frames=N or seconds=S stop after that many frames or seconds.
// It also stops at Ctrl+C or "quit"; then OnApplicationQuit is sent, as Unity does.
//
// Nothing is drawn, so stdin stands in for the mouse and keyboard, one command a line; PATH is the end
// of an object's path of names under the FairyGUI root, such as updateFailureWindow/btn_fail_sure
// (a name that siblings share takes its index, as in list/ListItem#1):
//   tree                          print the objects under the root
//   click PATH                    click it
//   text PATH VALUE               type VALUE into it
//   key PATH KEYCODE              press a key (UpArrow, DownArrow, LeftArrow, RightArrow) on it
//   page PATH CONTROLLER INDEX    select a page of one of its controllers
//   value PATH NUMBER             move a slider, or choose a combobox item, and raise onChanged
//   focus true|false              the app gains or loses focus (OnApplicationFocus)
//   pause true|false              the app is paused or resumed (OnApplicationPause)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using FairyGUI;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0 || (args[0] != "game" && args[0] != "mapedit"))
        {
            Console.Error.WriteLine("usage: Host.exe game|mapedit [name=value ...] [frames=N] [seconds=S]");
            return 2;
        }
        int frames = int.MaxValue;
        double seconds = double.MaxValue;
        var settings = args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)).ToList();
        foreach (var s in settings.Where(s => s[0] == "frames" || s[0] == "seconds"))
        {
            if (s[0] == "frames") frames = int.Parse(s[1]);
            else seconds = double.Parse(s[1]);
        }

        object scene;
        if (args[0] == "game")
        {
            var go = new GameObject("GameManager");
            go.SetActive(false);
            scene = go.AddComponent<EnterGame>();
            Apply(scene, settings);
            go.SetActive(true);
        }
        else
        {
            Apply(null, settings);
            var go = new GameObject("MapEdit");
            go.AddComponent<MapEditMain>();
            go.AddComponent<MyAStar>();
        }

        bool stop = false;
        Console.CancelKeyPress += (o, e) => { e.Cancel = true; stop = true; };
        var input = new ConcurrentQueue<string>();
        new Thread(() => { for (string line; (line = Console.ReadLine()) != null;) input.Enqueue(line); }) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew();
        double last = 0;
        for (int i = 0; i < frames && clock.Elapsed.TotalSeconds < seconds && !stop; i++)
        {
            double now = clock.Elapsed.TotalSeconds;
            while (input.TryDequeue(out string line)) stop |= Command(line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries));
            EngineLoop.Step((float)Math.Max(now - last, 0.001));
            last = now;
            Thread.Sleep(16);
        }
        EngineLoop.Quit();
        return 0;
    }

    /// <summary>Sets a field of the scene's component, or else a static property of Application or Screen.</summary>
    static void Apply(object component, System.Collections.Generic.List<string[]> settings)
    {
        foreach (var s in settings.Where(s => s[0] != "frames" && s[0] != "seconds"))
        {
            FieldInfo field = component?.GetType().GetField(s[0]);
            if (field != null) { field.SetValue(component, Convert(s[1], field.FieldType)); continue; }
            PropertyInfo prop = new[] { typeof(Application), typeof(Screen) }.Select(t => t.GetProperty(s[0], BindingFlags.Public | BindingFlags.Static)).FirstOrDefault(p => p != null && p.CanWrite);
            if (prop == null) throw new ArgumentException("unknown setting " + s[0]);
            prop.SetValue(null, Convert(s[1], prop.PropertyType));
        }
    }

    /// <summary>Runs one input command; true means quit.</summary>
    static bool Command(string[] c)
    {
        if (c.Length == 0) return false;
        if (c[0] == "quit") return true;
        if (c[0] == "focus") { EngineLoop.Focus(c.Length > 1 && c[1] == "true"); return false; }
        if (c[0] == "pause") { EngineLoop.Pause(c.Length > 1 && c[1] == "true"); return false; }
        if (c[0] == "tree") { foreach (var p in Walk(GRoot.inst, "")) Console.WriteLine(p.Key + " " + Describe(p.Value)); return false; }
        GObject obj = c.Length > 1 ? Walk(GRoot.inst, "").Where(p => p.Key == c[1] || p.Key.EndsWith("/" + c[1])).Select(p => p.Value).FirstOrDefault() : null;
        if (obj == null) { Console.WriteLine("no object " + (c.Length > 1 ? c[1] : "")); return false; }
        try
        {
            switch (c[0])
            {
                case "click": obj.onClick.Call(); break;
                case "text": obj.text = c.Length > 2 ? string.Join(" ", c.Skip(2)) : ""; break;
                case "key": obj.onKeyDown.Call(new InputEvent { keyCode = (KeyCode)Enum.Parse(typeof(KeyCode), c[2]) }); break;
                case "page": obj.asCom.GetController(c[2]).selectedIndex = int.Parse(c[3]); break;
                case "value":
                    if (obj is GSlider slider) { slider.value = double.Parse(c[2]); slider.onChanged.Call(); }
                    else { obj.asComboBox.selectedIndex = int.Parse(c[2]); obj.asComboBox.onChanged.Call(); }
                    break;
                default: Console.WriteLine("unknown command " + c[0]); break;
            }
        }
        catch (Exception e) { Console.WriteLine(e); }
        return false;
    }

    static IEnumerable<KeyValuePair<string, GObject>> Walk(GComponent com, string prefix)
    {
        for (int i = 0; i < com.numChildren; i++)
        {
            GObject child = com.GetChildAt(i);
            string name = child.name;
            for (int j = 0; j < com.numChildren; j++) if (j != i && com.GetChildAt(j).name == name) { name += "#" + i; break; }
            string path = name == "" ? prefix : prefix == "" ? name : prefix + "/" + name;
            yield return new KeyValuePair<string, GObject>(path, child);
            if (child is GComponent sub) foreach (var p in Walk(sub, path)) yield return p;
        }
    }

    static string Describe(GObject o)
    {
        return o.GetType().Name + (o.visible ? "" : " hidden") + (string.IsNullOrEmpty(o.text) ? "" : " \"" + o.text + "\"")
            + (o is GProgressBar bar ? " " + bar.value : "") + (o is GList list ? " selected " + list.selectedIndex : "");
    }

    static object Convert(string value, Type type)
    {
        return type.IsEnum ? Enum.Parse(type, value) : System.Convert.ChangeType(value, type);
    }
}
