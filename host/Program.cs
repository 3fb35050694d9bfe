// Does what Unity does for the two scenes: builds the objects the scene file would hold, then
// drives frames. "game": a GameObject "GameManager" with EnterGame. "mapedit": a GameObject with
// MapEditMain and MyAStar.
//
// Usage: mono Host.exe game|mapedit [name=value ...]
//   name=value sets an inspector field of EnterGame (webIP, webPort, isHttps, UpdateMode, WebUrl, ...)
//   or an engine setting of Application or Screen (dataPath, persistentDataPath, version,
//   internetReachability, width, height); frames=N or seconds=S stop after that many frames or seconds.
// It also stops at Ctrl+C; then OnApplicationQuit is sent, as Unity does.
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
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
        var clock = Stopwatch.StartNew();
        double last = 0;
        for (int i = 0; i < frames && clock.Elapsed.TotalSeconds < seconds && !stop; i++)
        {
            double now = clock.Elapsed.TotalSeconds;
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

    static object Convert(string value, Type type)
    {
        return type.IsEnum ? Enum.Parse(type, value) : System.Convert.ChangeType(value, type);
    }
}
