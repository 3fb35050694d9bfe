/*
 * Loads assets from AssetBundles using a map built from an Output.xml manifest. Initialize reads
 * the manifest into fileMap, keyed by asset path with its Assets/ prefix removed. LoadAsset and
 * LoadAssetBundle look a name up there, resolve the bundle file through FileUtils.getPath, and
 * load the bundle and its dependencies before returning the asset or bundle. LoadAsset caches
 * bundles in loadedBundle, while LoadAssetBundle loads from file on every call.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.IO;
namespace BaseFramework
{
    public class AssetLoader : IResourceLoader
    {
        /// <summary>
        /// Bundles opened by LoadAsset. Main bundles are keyed by full path and dependencies by the
        /// dependency name from the manifest; a null load result is cached too.
        /// </summary>
        public Dictionary<string, AssetBundle> loadedBundle = new Dictionary<string, AssetBundle>();
        private Dictionary<string, AssetBundleInfo> fileMap = new Dictionary<string, AssetBundleInfo>();
        /// <summary>
        /// Starts from an empty map, and without the XML file the map stays empty so every later
        /// lookup returns null. On the macOS editor, a dataPath of /Users/u/Proj/Assets becomes
        /// /users/u/proj/OSXEditor/Output.xml.
        /// </summary>
        public void Initialize(string fileList, System.Action initOK)
        {
            fileMap.Clear();
            string path = "";
            string uri = Application.persistentDataPath + "/" + AppConst.AppName + "/Output.xml";
            if (Application.platform == RuntimePlatform.OSXEditor)
            {
                path = Application.dataPath.ToLower().Replace("/assets", "/" + Application.platform + "/") + "Output.xml";
            }
            else
            {
                path = uri;
            }
            Debug.Log("AssetLoader init" + path);
            if (!File.Exists(path))
            {
                Debug.Log("XML不存在!");
            }
            else
            {
                Debug.Log("start load Xml!");
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                Debug.Log("load Xml end!");
                foreach (XmlElement element in doc.SelectSingleNode("files").ChildNodes)
                {
                    //读取<files>下的<file>表里的所有元素信息存储到fileMap
                    AssetBundleInfo abInfo = new AssetBundleInfo();
                    string resName = element.SelectSingleNode("fileName").InnerText;
                    abInfo.assetName = element.SelectSingleNode("assetName").InnerText;
                    abInfo.bundleName = element.SelectSingleNode("bundleName").InnerText;
                    XmlNode depNodes = element.SelectSingleNode("deps");
                    if (depNodes != null)
                    {
                        foreach (XmlElement depElement in depNodes.ChildNodes)
                        {
                            abInfo.AddDependence(depElement.InnerText);
                        }
                    }
                    // For example, Assets/Resources/ui/main.prefab is stored under ui/main.prefab.
                    // If two entries strip to the same key, Dictionary.Add throws.
                    resName = resName.Replace("Assets/Resources/", string.Empty);
                    resName = resName.Replace("Assets/Scenes/", string.Empty);
                    resName = resName.Replace("Assets/LuaTemp/", string.Empty);
                    fileMap.Add(resName, abInfo);
                }
            }
        }
        /// <summary>
        /// Tries the name as given and then lowercased, so a caller passing UI/Main.prefab still
        /// matches a lowercase key.
        /// </summary>
        public override T LoadAsset<T>(string fileName)
        {
            AssetBundleInfo abInfo = null;
            fileMap.TryGetValue(fileName, out abInfo);
            //没找到这个文件的情况下
            if (abInfo == null)
            {
                fileName = fileName.ToLower();//转换为小写试试
                fileMap.TryGetValue(fileName, out abInfo);
                if (abInfo == null)
                {
                    return null;
                }
            }

            string bundlePath = FileUtils.getPath(abInfo.bundleName);
            if (!File.Exists(bundlePath))
            {
                return null;
            }

            AssetBundle ab;  //尝试加载包体
            // The first request for a bundle path opens it; later requests reuse the cached
            // handle.
            if (!loadedBundle.ContainsKey(bundlePath))
            {
                ab = AssetBundle.LoadFromFile(bundlePath);
                loadedBundle.Add(bundlePath, ab);
            }
            else
            {
                ab = loadedBundle[bundlePath];
            }
            if (null == ab)
            {
                return null;
            }

            //加载资源的依赖包体
            if (abInfo.dependencies != null)
            {
                // Dependencies are opened before the asset load so that references into them can
                // resolve.
                foreach (string dep in abInfo.dependencies)
                {
                    AssetBundle tab;
                    if (!loadedBundle.ContainsKey(dep))
                    {
                        tab = AssetBundle.LoadFromFile(FileUtils.getPath(dep));
                        loadedBundle.Add(dep, tab);
                    }
                    else
                    {
                        tab = loadedBundle[bundlePath];
                    }
                }
            }
            // For an AssetBundle type argument, only logs the bundle's scene paths and returns
            // null.
            if (typeof(T).ToString() == "UnityEngine.AssetBundle")
            {
                foreach (string item in ab.GetAllScenePaths())
                {
                    Debug.Log("Get Scene Path:>>>" + item + " <<<From>>> " + fileName);
                }
                return null;
            }
            //加载资源目标
            return ab.LoadAsset<T>(abInfo.assetName);
        }
        /// <summary>
        /// Looks up the exact name only, with no lowercase retry. The bundle and its dependencies
        /// are loaded fresh on each call and not recorded in loadedBundle, so the caller owns the
        /// returned bundle.
        /// </summary>
        public override AssetBundle LoadAssetBundle(string fileName)
        {
            AssetBundleInfo abInfo = null;
            fileMap.TryGetValue(fileName, out abInfo);

            if (abInfo == null)
            {
                //没找到该资源中包含的AssetBundle包体文件
                return null;
            }
            ///计算出资源的相对于<persistent 和streamAssets>的相对路径
            string bundlePath = FileUtils.getPath(abInfo.bundleName);
            if (!File.Exists(bundlePath))
            {
                return null;
            }
            AssetBundle ab = AssetBundle.LoadFromFile(bundlePath);
            if (null == ab)
            {//没有找到AssetBundle包体文件
                return null;
            }
            //检查并加载资源所依赖的AssetBundle包体文件。
            if (abInfo.dependencies != null)
            {
                foreach (string dep in abInfo.dependencies)
                {
                    AssetBundle.LoadFromFile(FileUtils.getPath(dep));
                }
            }
            return ab;
        }
        /// <summary>
        /// fileName is used both as the bundle path and as the asset name. Reading req.assetBundle
        /// finishes the load within this call; null when there is no such bundle.
        /// </summary>
        public override T LoadAssetAsync<T>(string fileName)
        {
            AssetBundleCreateRequest req = AssetBundle.LoadFromFileAsync(FileUtils.getPath(fileName));
            if (req.assetBundle != null)
            {
                return req.assetBundle.LoadAsset<T>(fileName);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// This loader does not support text loading.
        /// </summary>
        public override string LoadText(string fileName)
        {
            throw new System.NotSupportedException();
        }
    }
    
}
