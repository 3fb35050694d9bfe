/*
 * Abstract contract shared by AssetLoader and ResourcesLoader: load a typed asset, load one
 * through the async path, load an AssetBundle by name, and load text.
 */
using System;
using UnityEngine;

namespace BaseFramework
{
    public abstract class IResourceLoader {
        public abstract T LoadAsset<T>(string fileName) where T : UnityEngine.Object;
        public abstract T LoadAssetAsync<T>(string fileName) where T : UnityEngine.Object;
        public abstract AssetBundle LoadAssetBundle(string abname);
        public abstract string LoadText(string fileName);
    }
}
