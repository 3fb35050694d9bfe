/*
 * Record of one asset's bundle name, asset name and the bundle names it depends on; the list is
 * created on the first AddDependence.
 */
using System.Collections.Generic;

namespace BaseFramework
{
    internal class AssetBundleInfo
    {
        public string bundleName;
        public string assetName;
        public List<string> dependencies;

        public void AddDependence(string dep)
        {
            if (dependencies == null)
            {
                dependencies = new List<string>();
            }
            dependencies.Add(dep);
        }
    }
}
