using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

/// <summary>Engine settings for a test: the copied Assets as data path, persistent data in a new temp folder.</summary>
static class TestEnv
{
    public static readonly string Assets = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets");

    public static string NewTempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>A temp copy of the Assets folder, for a test that adds files to it.</summary>
    public static string CopyAssets()
    {
        string data = NewTempDir();
        foreach (string f in Directory.GetFiles(Assets, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(data, f.Substring(Assets.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        return data;
    }

    /// <summary>As a new launch: the engine's paths, no loads left waiting from an earlier test's game, and PrefabMgr's
    /// statics made anew, since a scene load destroys its layer root.</summary>
    public static void Reset(string dataPath = null)
    {
        foreach (string name in new[] { "comFunDic", "errorFunDic" })
            ((System.Collections.IDictionary)typeof(LoaderBytesVO).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        typeof(PrefabMgr).TypeInitializer.Invoke(null, null);
        Application.dataPath = dataPath ?? Assets;
        Application.persistentDataPath = NewTempDir();
    }

    public static void Frames(int count, float dt = 1 / 60f)
    {
        for (int i = 0; i < count; i++) EngineLoop.Step(dt);
    }

    /// <summary>Drives frames in real time until the condition holds.</summary>
    public static bool Until(Func<bool> condition, double seconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            EngineLoop.Step(0.02f);
            Thread.Sleep(5);
        }
        return true;
    }

    /// <summary>The game scene: "GameManager" with EnterGame, as host/ builds it.</summary>
    public static EnterGame NewGame(int webPort, string webUrl = null)
    {
        var go = new GameObject("GameManager");
        EnterGame enter = go.AddComponent<EnterGame>();
        enter.webIP = "127.0.0.1";
        enter.webPort = webPort;
        enter.isHttps = false;
        enter.IsExceptionLog = true;
        enter.UpdateMode = webUrl != null;
        enter.WebUrl = webUrl;
        return enter;
    }

    /// <summary>A MonoBehaviour that runs AssetMgr's coroutines, as AppView does in the game.</summary>
    public static void CoroutineHost()
    {
        var view = new GameObject("loader").AddComponent<BaseFramework.AppView>();
        view.enabled = false;
        BaseFramework.AssetMgr.LoadMonoBehaviour = view;
    }

    /// <summary>Collects what is logged while it lives.</summary>
    public sealed class Log : IDisposable
    {
        public readonly List<string> Lines = new List<string>();
        public Log() { Application.logMessageReceived += OnLog; }
        void OnLog(string text, string trace, LogType type) { lock (Lines) Lines.Add(text); }
        public bool Has(string part) { return Count(part) > 0; }
        public int Count(string part) { lock (Lines) return Lines.FindAll(l => l.Contains(part)).Count; }
        public void Dispose() { Application.logMessageReceived -= OnLog; }
    }
}

/// <summary>The server stand-in (stubs/Server) on free loopback ports, stopped on Dispose.</summary>
sealed class ServerProcess : IDisposable
{
    public readonly int HttpPort, TcpPort;
    Process process;

    public ServerProcess(string args = "", int httpPort = 0, int tcpPort = 0)
    {
        HttpPort = httpPort == 0 ? FreePort() : httpPort;
        TcpPort = tcpPort == 0 ? FreePort() : tcpPort;
        Start(args);
    }

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public void Start(string args = "")
    {
        string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/Server/bin/Debug/net48/Server.exe"));
        var info = new ProcessStartInfo("mono", "\"" + exe + "\" http=" + HttpPort + " tcp=" + TcpPort + " " + args) { UseShellExecute = false, RedirectStandardOutput = true };
        process = Process.Start(info);
        string line = process.StandardOutput.ReadLine();
        if (line == null || !line.StartsWith("Listening")) throw new Exception("server stand-in did not start: " + line);
        new Thread(() => { while (process.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        if (process == null) return;
        process.Kill();
        process.WaitForExit();
        process = null;
    }

    public void Dispose() { Stop(); }
}
