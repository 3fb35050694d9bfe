using System;
using System.Collections.Generic;
using System.IO;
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

    public static void Reset(string dataPath = null)
    {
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

    /// <summary>Collects what is logged while it lives.</summary>
    public sealed class Log : IDisposable
    {
        public readonly List<string> Lines = new List<string>();
        public Log() { Application.logMessageReceived += OnLog; }
        void OnLog(string text, string trace, LogType type) { lock (Lines) Lines.Add(text); }
        public bool Has(string part) { lock (Lines) return Lines.Exists(l => l.Contains(part)); }
        public void Dispose() { Application.logMessageReceived -= OnLog; }
    }
}
