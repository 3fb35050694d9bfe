/*
 * Three small adapters each take a finished LoaderBytesVO and pass its result to a stored
 * callback. Loader instantiates the prefab at the local origin, LoaderRes registers the load with
 * AssetMgr and passes the resource name, and PackLoader passes the name together with the data
 * cast to an AssetBundle.
 */
using BaseFramework;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// lua调用加载器
/// </summary>
public class Loader
{
	public System.Action<GameObject> callback;

	public Loader(System.Action<GameObject> callback)
	{
		this.callback = callback;
	}
	public void LoadCom(LoaderBytesVO loaderBytesVO)
	{
		GameObject prefab = GameObject.Instantiate(loaderBytesVO.GetPrefab());
		prefab.transform.localPosition = Vector3.zero;
		prefab.gameObject.SetActive(true);
		callback(prefab);
	}
}

public class LoaderRes
{
	public System.Action<string> callback;
	public LoaderRes(System.Action<string> callback)
	{
		this.callback = callback;
	}
	public void LoadCom(LoaderBytesVO loaderBytesVO)
	{
		AssetMgr.AddResLoad(loaderBytesVO);
		if (callback != null)
		{
			callback(loaderBytesVO.resName);
		}
	}
}
/// <summary>
/// 
///lua调用加载器   AssetBundle
/// </summary>
public class PackLoader
{
	public System.Action<string, AssetBundle> callback;
	public PackLoader(System.Action<string, AssetBundle> callback)
	{
		this.callback = callback;
	}
	public void LoadCom(LoaderBytesVO obj)
	{
		// The as cast gives null when data is not an AssetBundle, and the callback is still
		// invoked with that null.
		AssetBundle asset = obj.data as AssetBundle;
		callback(obj.resName, asset);
	}
}
