// Stand-in for Unity's AssetBundle: here a bundle is a zip file whose entries are assets by their
// project path, such as "Assets/LuaTemp/main.bytes".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("no bundle file at " + path); return null; }
            AssetBundle bundle = LoadFromMemory(File.ReadAllBytes(path));
            if (bundle != null) bundle.name = Path.GetFileName(path);
            return bundle;
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                var bundle = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                    foreach (var e in zip.Entries.Where(e => e.Name != ""))
                        using (var s = e.Open())
                        {
                            var ms = new MemoryStream();
                            s.CopyTo(ms);
                            bundle.entries[e.FullName] = ms.ToArray();
                        }
                return bundle;
            }
            catch (Exception e)
            {
                Debug.LogError("bundle data is not a zip: " + e.Message);
                return null;
            }
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) }; }

        public bool isStreamedSceneAssetBundle { get { return GetAllScenePaths().Length > 0; } }
        public string[] GetAllScenePaths() { return entries.Keys.Where(k => k.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray(); }

        /// <summary>By full path (any case), or by file name without extension.</summary>
        internal string Find(string name)
        {
            if (entries.ContainsKey(name)) return entries.Keys.First(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
            return entries.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase));
        }

        public Object LoadAsset(string name) { return LoadAsset(name, null); }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
        public Object LoadAsset(string name, Type type)
        {
            string key = Find(name);
            return key == null ? null : Assets.Create(key, () => entries[key], type);
        }

        /// <summary>Every asset; an image gives its texture and its sprite, as Unity's sprite imports do.</summary>
        public Object[] LoadAllAssets()
        {
            var all = new List<Object>();
            foreach (string k in entries.Keys)
            {
                Object asset = Assets.Create(k, () => entries[k], null);
                if (asset != null) all.Add(asset);
                if (asset is Texture2D) all.Add(Assets.Create(k, () => entries[k], typeof(Sprite)));
            }
            return all.ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects) { entries.Clear(); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle;
    }
}
