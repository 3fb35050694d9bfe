/*
 * Loader over Unity's Resources folder. Names are turned into Resources paths by
 * FileUtils.getLocalPath, bundles are read from the FileUtils.getPath location, text loading is
 * unsupported, and Initialize does nothing.
 */
using System;
using System.IO;
using UnityEngine;

namespace BaseFramework
{
    public class ResourcesLoader : IResourceLoader
    {
        public void Initialize(string fileList, Action initOK)
        {
        }

        public override T LoadAsset<T>(string fileName)
        {
            // Typed load that returns null when nothing of type T exists at that path.
            return Resources.Load<T>(FileUtils.getLocalPath(fileName));
        }

        public override AssetBundle LoadAssetBundle(string abname)
        {
            // Returns null without loading when no file exists at the resolved path.
            string path = FileUtils.getPath(abname);
            if (File.Exists(path))
            {
                return AssetBundle.LoadFromFile(path);
            }

            return null;
        }

        /// <summary>
        /// Reading req.asset finishes the load within this call; null when nothing matches.
        /// </summary>
        public override T LoadAssetAsync<T>(string fileName)
        {
            ResourceRequest req = Resources.LoadAsync<T>(FileUtils.getLocalPath(fileName));
            if (req.asset != null)
            {
                return (T)req.asset;
            }
            else
            {
                return null;
            }
        }

        public override string LoadText(string fileName)
        {
            throw new System.NotSupportedException();
        }
    }
}
