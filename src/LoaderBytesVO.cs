/*
 * Downloads a resource by path with UnityWebRequest and fans its completion out to every callback
 * registered under the same resource name. The callbacks live in two static per-name lists. The
 * constructor starts a download only when isLoad is set and no list exists yet for the name, so a
 * second request for a pending name just adds its callbacks. DownLoad calls Load itself
 * regardless. On success, data holds the raw request or a decoded AssetBundle or asset. ExeComFun
 * runs either the success or the error list once, then drops both lists for that name. Failed
 * requests are retried up to loadMaxIndex attempts.
 */
using BaseFramework;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class LoaderBytesVO
{
    public string resName;
    public string resPath;
    /// <summary>
    /// When this is AssetBundle, the downloaded bytes become the bundle itself. For other
    /// ".unity3d" paths it chooses which asset inside the bundle becomes data.
    /// </summary>
    public System.Type type = null;
    public object data; //下载的数据
    public object target; //绑定对象
    UnityWebRequest www;
    /// <summary>
    /// When false, as DownLoad sets it, the success path skips all bundle decoding and data stays
    /// the UnityWebRequest itself.
    /// </summary>
    public bool isLoadAll = true;

    /// <summary>
    /// Keyed by resName and shared by all instances. An entry exists from the first construction
    /// for a name until ExeComFun removes it, and its presence is what stops the constructor from
    /// starting a second download.
    /// </summary>
    static Dictionary<string, List<System.Action<LoaderBytesVO>>> comFunDic = new Dictionary<string, List<System.Action<LoaderBytesVO>>>();
    static Dictionary<string, List<System.Action<LoaderBytesVO>>> errorFunDic = new Dictionary<string, List<System.Action<LoaderBytesVO>>>();


    int loadIndex = 0;
    /// <summary>
    /// With 5, failures one to four dispose the request and retry, and the fifth failure runs the
    /// error callbacks, so at most five requests are sent.
    /// </summary>
    int loadMaxIndex = 5; //失败了重复加载次数

    public LoaderBytesVO(string resPath, string resName, System.Type type = null, System.Action<LoaderBytesVO> comFun = null, object target = null, bool isLoad = false, System.Action<LoaderBytesVO> errorFun=null)
    {
        loadIndex = 0;
        this.type = type;
        this.resName = resName;
        this.resPath = resPath;
        this.target = target;
        List<System.Action<LoaderBytesVO>> actionList = null;

        List<System.Action<LoaderBytesVO>> errorActionList = null;
        // The error list is created for every new name even without errorFun, so ExeComFun later
        // finds and removes it along with the completion list.
        if (errorFunDic.ContainsKey(resName))
        {
            errorActionList = errorFunDic[resName];
        }
        else
        {
            errorActionList = new List<System.Action<LoaderBytesVO>>();
            errorFunDic[resName] = errorActionList;
        }
        if (errorFun != null)
        {
            errorActionList.Add(errorFun);
        }

        // Later instances with the same name only queue comFun. Their callbacks are then invoked
        // with the instance that actually downloaded, not with the instance they were registered
        // on.
        if (comFunDic.ContainsKey(resName))
        {
            actionList = comFunDic[resName];
            if (comFun != null) { actionList.Add(comFun); }

        }
        else
        {
            actionList = new List<System.Action<LoaderBytesVO>>();
            comFunDic[resName] = actionList;
            if (comFun != null) { actionList.Add(comFun); }

            if (isLoad)
            {
                Load();
            }
        }
    }

    /// <summary>
    /// The path is formatted by AssetMgr, and the coroutine runs on AssetMgr's MonoBehaviour host,
    /// so that host must stay active for the download to finish.
    /// </summary>
    private void Load()
    {
        string path = resPath;
        path = AssetMgr.FormatPath(path);
        AssetMgr.LoadMonoBehaviour.StartCoroutine(loadPath(path));
    }

    IEnumerator loadPath(string path)
    {
        www = UnityWebRequest.Get(path);
        yield return www.SendWebRequest();
        if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
        {
            loadIndex++;
            Debug.Log(path+"加载失败:" + loadIndex + "/" + loadMaxIndex);
            if(loadIndex>= loadMaxIndex)
			{
                Debug.Log(path + "加载失败");
                ExeComFun(true);
			}
			else
			{
                www.Dispose();
                Load();
            }
        }
        else if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log(path + "加载成功");
            // data starts as the request itself and is replaced below only when a bundle or a
            // matching asset is decoded.
            data = www;
            // Under these AppConst flags, the raw bytes are cached under Util.DataPath using the
            // bundle name that AssetMgr reports for resName. No file is written when it reports
            // none.
            if (AppConst.DynamicUpdate && !AppConst.isWeb && AppConst.isLoadFile)
            {
                FileVdataInfo bundle = AssetMgr.GetFileBundleInfoAllName(resName);
                if (bundle != null)
                {
                    string path1 = Util.DataPath + bundle.bundleName;
                    File.WriteAllBytes(path1, www.downloadHandler.data);
                    Debug.Log("写入文件=" + path1);
                }
            }

            if (isLoadAll)
            {
                //加载的为bundle
                if (this.type != null && this.type == typeof(AssetBundle))
                {
                    if (AppConst.isWeb||AppConst.DynamicUpdate)
                    {
                        asset = AssetBundle.LoadFromMemory(www.downloadHandler.data);
                        data = asset;
                    }
                    else
                    {
                        data = AssetBundle.LoadFromMemory(www.downloadHandler.data);
                    }
                }
                else if (path.IndexOf(".unity3d") > 0 && path.IndexOf(".manifest") < 0)
                {
                    AssetBundle asset = null;
                    if (AppConst.isWeb || AppConst.DynamicUpdate)
                    {
                        asset = AssetBundle.LoadFromMemory(www.downloadHandler.data);
                        this.asset = asset;
                    }
                    else
                    {
                        asset = AssetBundle.LoadFromMemory(www.downloadHandler.data);
                    }

                    // Streamed scene bundles are skipped because they hold scenes rather than
                    // loadable assets.
                    if (asset != null && !asset.isStreamedSceneAssetBundle)
                    {
                        Object[] assets = asset.LoadAllAssets();
                        if (assets == null || assets.Length == 0)
                        {
                            Debug.Log(path + "资源出错");
                        }
                        else if (this.type != null)
                        {
                            foreach (var item in assets)
                            {
                                // This compares exact runtime types, so subclasses do not match.
                                // The loop does not stop at a match, so the last matching asset
                                // wins.
                                if (item.GetType() == this.type)
                                {
                                    data = item;
                                }
                            }
                        }

                    }
                }
            }
            // Callbacks run only while the name's list still exists. Once any instance for this
            // name has completed, ExeComFun has already removed it.
            if (comFunDic.ContainsKey(resName))
            {
                ExeComFun();
            }
        }

    }

    public AssetBundle asset;

    /// <summary>
    /// Returns null whenever data is not a GameObject, for example when it is still the
    /// UnityWebRequest.
    /// </summary>
    public GameObject GetPrefab()
    {
        if (data != null) return data as GameObject;
        Debug.Log(resName);
        Debug.Log(www);
        return default;
    }
    
    /// <summary>
    /// 执行完成方法
    /// </summary>
    public void ExeComFun(bool error=false)
    {
        // On error only the error list runs, and on success only the completion list runs. Both
        // lists are removed either way, so a later construction with this name starts a fresh
        // download and fresh lists.
        if (errorFunDic.ContainsKey(resName))
        {
            if (error)
            {
                List<System.Action<LoaderBytesVO>> actionList = errorFunDic[resName];
                for (int i = 0; i < actionList.Count; i++)
                {
                    actionList[i].Invoke(this);
                }
            }
            errorFunDic.Remove(resName);
        }
        if (comFunDic.ContainsKey(resName))
        {
            if (!error)
            {
                List<System.Action<LoaderBytesVO>> actionList = comFunDic[resName];
                for (int i = 0; i < actionList.Count; i++)
                {
                    actionList[i].Invoke(this);
                }
            }
            comFunDic.Remove(resName);
        }
    }

    public AssetBundle GetAssetBundle()
    {
        if (www == null) return null;
        return DownloadHandlerAssetBundle.GetContent(www);
    }

    /// <summary>
    /// Replaces data with the first asset in the bundle, so later calls return that asset and the
    /// bundle reference is no longer held in data.
    /// </summary>
    public object GetOneAssetBundleData()
    {
        if (data == null) return null;
        if(data is AssetBundle)
        {
            Object [] ary = (data as AssetBundle).LoadAllAssets();
            data = ary[0];
        }
        return data;
    }

    /// <summary>
    /// Leaves data unchanged. It returns the first asset whose exact type equals type, and
    /// otherwise returns data itself.
    /// </summary>
    public object GetTypeAssetBundleData(System.Type type)
    {
        if (data == null) return null;
        if (data is AssetBundle)
        {
            Object[] ary = (data as AssetBundle).LoadAllAssets();
            foreach (var t in ary)
            {
                if (t.GetType() == type)
                {
                    return t; //如果类型相同则返回对象
                }
            }
        }

        return data;
    }


    public bool IsWWW()
    {
        if (www != null) return true;
        return false;
    }

    /// <summary>
    /// asset is set only in the web or dynamic-update branches, so only those bundles are unloaded
    /// here, together with the objects loaded from them.
    /// </summary>
    public void Dispose()
    {
        if (www != null)
        {
            www.Dispose();
        }

        if (asset != null)
            asset.Unload(true);

        www = null;
    }

    public float Progress()
    {
        if (www != null)
        {
            return www.downloadProgress;
        }
        return 0;
    }

	public byte[] GetWebData()
	{
        if(www!=null)
		{
            return www.downloadHandler.data;
		}
        return null;
	}

    public string GetWebText()
    {
        if (www != null)
        {
            return www.downloadHandler.text;
        }
        return null;
    }

    public AssetBundle GetAssetBundleData()
    {
        if (data != null) return data as AssetBundle;
        return null;
    }

    /// <summary>
    /// The asset name inside the bundle is "Assets/Resources/" plus path. Returns null when data is
    /// not an AssetBundle.
    /// </summary>
    public object LoadAssetBundleData(string path)
    {
        AssetBundle assetBundle = GetAssetBundleData();
        if(assetBundle!=null)
        {
            return assetBundle.LoadAsset("Assets/Resources/" + path);
        }
        return null;
    }

    /// <summary>
    /// Passes isLoad true, so a download starts only if no request for resName is already pending.
    /// </summary>
    public static LoaderBytesVO Load(string resPath, string resName, System.Type type = null, System.Action<LoaderBytesVO> comFun = null, object target = null, System.Action<LoaderBytesVO> errorFun = null)
    {
       return new LoaderBytesVO(resPath, resName, type, comFun, target, true, errorFun);
    }

    /// <summary>
    /// The constructor gets isLoad false, and Load is then called directly, so this downloads even
    /// when the name is pending. With isLoadAll false, data stays the raw request.
    /// </summary>
    public static LoaderBytesVO DownLoad(string resPath,string resName, System.Action<LoaderBytesVO> comFun = null)
    {
        LoaderBytesVO loaderBytesVO = new LoaderBytesVO(resPath, resName,null, comFun) {isLoadAll=false };
        loaderBytesVO.Load();
        return loaderBytesVO;
    }


}
