/*
 * Parents prefab instances under a root GameObject, or under named layer objects beneath it. It
 * keeps a reference count per loaded resource path and releases the loader entry through AssetMgr
 * when the count reaches zero. CreatePrefab instantiates from a LoaderBytesVO that AddRes must
 * already have stored under "Prefabs/" plus the URL. LoadPrefab instead loads asynchronously and
 * instantiates in its callback.
 */
using BaseFramework;
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;
public class PrefabMgr
{
	static private GameObject layerPrefab;
	static private HashMap<string, PrefabObject> layerMap;
	static public Dictionary<string, int> loadNumDic;
	static public HashMap<string, LoaderBytesVO> ResMap;
	static PrefabMgr()
	{
		layerMap = new HashMap<string, PrefabObject>();
		loadNumDic = new Dictionary<string, int>();
		ResMap = new HashMap<string, LoaderBytesVO>();
		// The root object is created by the static constructor, on first use of PrefabMgr.
		layerPrefab = new GameObject("layerPrefab");
	}

	public static PrefabObject AddLayer(int layerIndex, string name)
	{
		PrefabObject view = new PrefabObject();
		view.CreatePrefab(name);
		AddChild(view.gameObject, layerPrefab);
		layerMap.Add(name, view);

		return view;
	}

	public static void ShowView(BasePrefab view, string layerName = null)
	{
		GameObject par = null;
		// Without a layer name, or when the lookup yields no object, the view goes under the root
		// object.
		if (layerName != null)
		{
			par = layerMap.Get(layerName).gameObject;
		}
		if (par == null)
		{
			par = layerPrefab;
		}
		AddChild(view.gameObject, par);
	}



	public static void AddChild(GameObject prefab, GameObject parent)
	{
		// Re-adding a child under its current parent only moves it to the last sibling index and
		// keeps its transform. Otherwise it is reparented and its local rotation, position and
		// scale are reset.
		if (prefab.transform.parent != null && prefab.transform.parent == parent.transform)
		{
			prefab.transform.SetSiblingIndex(parent.transform.childCount - 1);
		}
		else
		{
			prefab.transform.SetParent(parent.transform);
			prefab.transform.localRotation = Quaternion.Euler(0, 0, 0);
			prefab.transform.localPosition = Vector3.zero;
			prefab.transform.localScale = Vector3.one;
		}
	}

	public static void AddChild(PrefabObject prefab, PrefabObject parent)
	{
		//添加Child
		AddChild(prefab.gameObject, parent.gameObject); //添加节点到页面里边
	}

	/// <summary>
	/// The first loader stored for a path is kept, and later calls only raise the count. Two AddRes
	/// calls followed by one RemoveRes leave a count of 1; a second RemoveRes removes the entry and
	/// calls AssetMgr.RemoveLoad.
	/// </summary>
	public static void AddRes(string pathName, LoaderBytesVO loaderBytesVO = null)
	{
		if (!ResMap.ContainsKey(pathName))
		{
			ResMap.Add(pathName, loaderBytesVO);
		}
		if (!loadNumDic.ContainsKey(pathName))
		{
			loadNumDic[pathName] = 1;
		}
		else
		{
			loadNumDic[pathName] = loadNumDic[pathName] + 1;
		}
	}
	public static void RemoveRes(string packageName)
	{
		// Unknown names are ignored, so extra RemoveRes calls do not push a count below zero.
		if (loadNumDic.ContainsKey(packageName))
		{
			int num = loadNumDic[packageName];

			num--;
			loadNumDic[packageName] = num;
			if (num <= 0)
			{
				loadNumDic.Remove(packageName);
				LoaderBytesVO bg = ResMap.Get(packageName);
				ResMap.Remove(packageName);
				AssetMgr.RemoveLoad(packageName);
			}
		}
	}
	public static void AddChildPrefab(GameObject prefab, GameObject parent)
	{
		prefab.transform.SetParent(parent.transform);
		prefab.transform.localRotation = Quaternion.Euler(0, 0, 0);
		prefab.transform.localPosition = Vector3.zero;
		prefab.transform.localScale = Vector3.one;
	}

	//加载预制
	public static void LoadPrefab(string resUrl, System.Action<GameObject> callback)
	{
		Loader loader = new Loader(callback);
		// When loading finishes, Loader.LoadCom instantiates the object returned by GetPrefab and
		// hands it to callback.
		AssetMgr.LoadAssetBundle("Prefabs/" + resUrl, loader.LoadCom, typeof(GameObject), null);
	}
	//加载预制
	public static GameObject CreatePrefab(string resUrl)
	{
		string lodeUrl = "Prefabs/" + resUrl;
		LoaderBytesVO obj = ResMap.Get(lodeUrl);
		if (obj == null)
        {
			DebugKit.LogError("找不到Prefab：" + lodeUrl);
			return null;
		}
		GameObject prefab = GameObject.Instantiate(obj.GetPrefab());
        prefab.transform.localPosition = Vector3.zero;
        prefab.gameObject.SetActive(true);
        return prefab;
	}
    #region 把加载出来的对象放到FairyUI组件接收
    public static GameObject CreatePrefab(string resUrl, GGraph txGraph)
    {
		GameObject gc=PrefabMgr.CreatePrefab(resUrl);
		// A missing prefab stops here, before the graph is given a wrapper.
		if (gc == null) return null;
		gc.transform.localPosition = new Vector3(0, 0, 0);
		// GoWrapper lets the FairyGUI graph display and own the placement of the plain GameObject.
		GoWrapper wrapper= new GoWrapper(gc);
		txGraph.SetNativeObject(wrapper);
		return gc;
    }
	#endregion
    public static GameObject CreatePublicPrefab(string resUrl)
    {
		// Loads synchronously from Resources under "Public/" rather than from a bundle.
		GameObject prefab = GameObject.Instantiate(Resources.Load("Public/" + resUrl) as GameObject);
		prefab.transform.localPosition = Vector3.zero;
		prefab.gameObject.SetActive(true);
		return prefab;
	}
}
