using UnityEngine;

namespace BaseFramework
{
    /// <summary>
    /// Loads bundles for Lua: through AssetLoader's Output.xml map in UpdateMode, otherwise through
    /// ResourcesLoader. The loader is made and initialised on first use, after the hot update.
    /// </summary>
    public class ResourceManager : Manager
    {
        private IResourceLoader loader;

        private IResourceLoader Loader
        {
            get
            {
                if (loader == null)
                {
                    if (AppConst.UpdateMode)
                    {
                        AssetLoader assetLoader = new AssetLoader();
                        assetLoader.Initialize(null, null);
                        loader = assetLoader;
                    }
                    else
                    {
                        ResourcesLoader resourcesLoader = new ResourcesLoader();
                        resourcesLoader.Initialize(null, null);
                        loader = resourcesLoader;
                    }
                }
                return loader;
            }
        }

        public AssetBundle LoadAssetBundle(string abname)
        {
            return Loader.LoadAssetBundle(abname);
        }
    }
}
