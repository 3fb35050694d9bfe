/*
 * Static helpers that load FairyGUI packages with reference counts, place prefabs into GGraph
 * holders, load icons and sprites, and show the modal waiting window and short text tips.
 * AddLoadePack keys packages by AppConst.FguiPackPath plus the name, while LoaderOtherPack keys
 * them by the given url. In update mode each starts an AssetMgr bundle load whose completion
 * handler registers the bundle and calls the callback carried as the load target; otherwise the
 * package is added from its path straight away. Both routes share IsLoadDic and PackageDic, so
 * each add needs one matching remove with the same key.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using BaseFramework;


public class UIMgr
{
    /// <summary>
    /// Maps a package key to true once an add has been attempted; the entry is dropped only when
    /// the package is unloaded.
    /// </summary>
    public static Dictionary<string, bool> IsLoadDic = new Dictionary<string, bool>();
    /// <summary>
    /// Reference count per package key: adds minus removes, with the entry removed when it reaches
    /// zero.
    /// </summary>
    public static Dictionary<string, int> PackageDic = new Dictionary<string, int>();
    static GObject globalModalWaitingWin = null;
    /// <summary>
    /// Registers each native font name inside the GameFont asset as a FairyGUI dynamic font. The
    /// first name becomes the UI default; if the asset is missing or lists no names, the default
    /// stays as it was.
    /// </summary>
    public static void Init()
    {
        Font font = AssetMgr.GetFonts("GameFont");

        if (font != null)
        {
            if (font.fontNames.Length>0)
            {
                for (int i = 0; i < font.fontNames.Length; i++)
                {
                    string name = font.fontNames[i];
                    FontManager.RegisterFont(new DynamicFont()
                    {
                        nativeFont = font,
                        name = name
                    }, name);
                    Debug.Log("加入字体====="+ name);

                }
                UIConfig.defaultFont = font.fontNames[0];
            }
        }

    }

    /// <summary>
    /// The package is added to FairyGUI only the first time a key is seen, but the count rises on
    /// every call; for example, two calls for the same path give one UIPackage.AddPackage and a
    /// count of 2.
    /// </summary>
    public static void AddPackage(string pathName, AssetBundle bundle = null)
    {
        if (!IsLoadDic.ContainsKey(pathName))
        {

             
            try
            {
                if (bundle == null)
                {
                    UIPackage.AddPackage(pathName);
                }
                else
                {
                    // The same bundle is passed as both the description bundle and the resource
                    // bundle.
                    UIPackage.AddPackage(bundle, bundle);
                }

            }
            catch (System.Exception)
            {
                Debug.Log("找不到包："+ pathName);
            }

            // Marked as loaded even when the add threw, so later calls for this path only raise
            // the count and do not try again.
            IsLoadDic[pathName] = true;
        }

        if (!PackageDic.ContainsKey(pathName))
        {
            PackageDic[pathName] = 1;
        }
        else
        {
            PackageDic[pathName] += 1;
        }
    }

    public static void RemovePackage(string packageName)
    {
        // Keys that contain /Public are never counted down or unloaded, so such packages stay
        // loaded.
        if(packageName.IndexOf("/Public") != -1)
        {
            return;
        }
        if (PackageDic.ContainsKey(packageName))
        {

                int count = PackageDic[packageName];
                count--;
                PackageDic[packageName] = count;
                if (count <= 0)
                {
                    // FairyGUI knows the package by its name without the FguiPackPath prefix,
                    // while the dictionaries and AssetMgr use the full key.
                    UIPackage.RemovePackage(packageName.Replace(AppConst.FguiPackPath, ""));
                    PackageDic.Remove(packageName);
                    IsLoadDic.Remove(packageName);
                    AssetMgr.RemoveLoad(packageName);
                }
            
        }

    }

    /// <summary>
    /// 方法描述:加载包
    /// </summary>
    public static void AddLoadePack(string packName, System.Action<string> callback)
    {
        // Every key is built with the prefix, but callers get the bare packName back, on both the
        // immediate and the bundle route.
        string packNameN = AppConst.FguiPackPath + packName;

        if (!IsLoadDic.ContainsKey(packNameN))
        {

            if (AppConst.UpdateMode)
            {
                // The callback travels as the load target and is called from LoadePackCom after
                // the bundle is registered.
                AssetMgr.LoadAssetBundle(packNameN, LoadePackCom, typeof(AssetBundle), callback);
            }
            else
            {
                AddPackage(packNameN);
                // On the immediate routes the callback is invoked directly, so it must not be null
                // here; LoadePackCom, by contrast, checks for null.
                callback(packName);
            }

        }
        else
        {
            AddPackage(packNameN);
            callback(packName);
        }



    }
    //加载完成
    static void LoadePackCom(LoaderBytesVO obj)
    {
        AssetBundle bundle = obj.data as AssetBundle;
        string pathName = obj.resName;

        // The key counted here is obj.resName, so RemoveLoadePack matches it only when that equals
        // the path that was requested.
        AddPackage(pathName, bundle);
        System.Action<string> callBack = obj.target as System.Action<string>;

        if (callBack != null)
        {
            callBack(pathName.Replace(AppConst.FguiPackPath, ""));
        }
    }


    /// <summary>
    /// 方法描述:移除包
    /// </summary>
    public static void RemoveLoadePack(string packName)
    {
        RemovePackage(AppConst.FguiPackPath + packName);
    }



    #region UI和预设操作
    /// <summary>
    /// The local rotation, position and scale are reset after parenting, so the object sits at the
    /// parent's origin, unrotated and at unit scale.
    /// </summary>
    public static void AddChildPrefab(GameObject prefab, GameObject parent)
    {
        prefab.transform.SetParent(parent.transform);
        prefab.transform.localRotation = Quaternion.Euler(0, 0, 0);
        prefab.transform.localPosition = Vector3.zero;
        prefab.transform.localScale = Vector3.one;
    }


    public static void LoadPrefab(string resUrl, System.Action<GameObject> callback)
    {
        // The callback is held by a Loader, whose LoadCom is given to AssetMgr as the completion
        // handler.
        Loader loadRes = new Loader(callback);

        AssetMgr.LoadAssetBundle("Prefabs/" + resUrl, loadRes.LoadCom, typeof(GameObject), null);
    }
    public static GameObject CreatePrefab(string resUrl)
    {
        return PrefabMgr.CreatePrefab(resUrl);
    }
    public static GameObject CreatePrefab(string resUrl, GGraph txGraph)
    {
        return SetGoWrapper(CreatePrefab(resUrl), txGraph);
    }
    /// <summary>
    /// 方法描述::设定UI模型
    /// </summary>
    /// <param name="prefab"></param>
    /// <param name="txGraph"></param>
    /// <returns></returns>
    public static GameObject SetGoWrapper(GameObject prefab, GGraph txGraph)
    {
        if (prefab == null)
        {
            return null;
        }
        prefab.transform.localPosition = new Vector3(0, 0, 0);
        GoWrapper goWrapper = new GoWrapper(prefab);
        txGraph.SetNativeObject(goWrapper);
        return prefab;
    }

    public static void CreateUIPrefab(string resUrl, GGraph txGraph)
    {

        // The graph is passed as the load target and read back in CreateUIPrefabCom.
        AssetMgr.LoadAssetBundle("Prefabs/" + resUrl, CreateUIPrefabCom, typeof(GameObject), txGraph);
    }

    //加载成功
    private static void CreateUIPrefabCom(LoaderBytesVO loader)
    {

        // When the resource is missing, only an error is logged and the graph keeps its current
        // content.
        if (loader.data == null)
        {
            DebugKit.LogError("的不到资源" + loader.resName);
            return;
        }


        // A fresh instance is made on each load, so repeated calls for one graph replace what it
        // shows.
        GameObject prefab = GameObject.Instantiate(loader.GetPrefab());
        prefab.transform.localPosition = new Vector3(0, 0, 0);
        GoWrapper goWrapper = new GoWrapper(prefab);
        (loader.target as GGraph).SetNativeObject(goWrapper);
    }
    #endregion


    #region 加载icon包,删除icon包 
    /// <summary>
    /// After the pack loads, its bundle is looked up through the URL passed to the callback. The
    /// named png sprite is read from under the bundle's resName folder, and callback receives a
    /// copy of it, or null when the bundle or the sprite is missing.
    /// </summary>
    public static void LoadIconPack(string packName, string resName, System.Action<System.Object> callback)
    {
        AssetMgr.LoadRes(packName, (string rsUrl) =>
        {


            LoaderBytesVO resInfo = AssetMgr.GetRes(rsUrl);
            AssetBundle temBundle = resInfo.GetAssetBundleData();
            Sprite sp = null;
            if (temBundle != null)
            {
                //Assets/Resources/Bundle/Icon_attr_1001/icon_attr_1001.png
                sp = temBundle.LoadAsset<Sprite>("Assets/Resources/" + resInfo.resName + "/" + resName + ".png");
                if (sp != null)
                {
                    sp = GameObject.Instantiate(sp);

                }
            }

            if (callback != null)
            {
                callback(sp);
            }


        });
    }
    /// <summary>
    /// 删除已经缓存的图片
    /// </summary>
    public static void DelIconPack(string packName, string resName)
    {
        // Unloads through AssetMgr only when a loaded entry exists for packName.
        LoaderBytesVO resInfo = AssetMgr.GetRes(packName);
        if (resInfo != null)
        {
            AssetMgr.RemoveLoad(packName);
        }
    }
    #endregion


    /// <summary>
    /// Like LoadIconPack, the callback receives a string rather than the sprite, and the sprite is
    /// read afterwards through AssetMgr.
    /// </summary>
    public static void LoadSprite(string resUrl, System.Action<string> callback)
    {
        AssetMgr.LoadRes(resUrl, callback, typeof(Sprite));
    }

    /// <summary>
    /// 方法描述:使用resources路径加载图片(一般不推荐)
    /// </summary>
    public static Sprite LoadResourcesSprite(string resUrl)
    {
        // Returns null when no Sprite exists at that Resources path.
        return UnityEngine.Resources.Load(resUrl, typeof(Sprite)) as Sprite;
    }



    ///////提示窗口方法///////////////////

    #region 等待窗口


    public static void ShowModalWait(string tips)
    {
        // GRoot shows its waiting window first, so that window can then be found among GRoot's
        // children by resource URL. It is looked up once and cached; if it isn't found, the search
        // runs again on the next call. A null tips string shows the default loading text.
        GRoot.inst.ShowModalWait();

        if (globalModalWaitingWin == null)
        {
            UIConfig.globalModalWaiting = UIPackage.GetItemURL("waitingwin", "ModalWaitingWin");

            for (int i = 0; i < GRoot.inst.numChildren; i++)
            {
                var child = GRoot.inst.GetChildAt(i);
                if (child.resourceURL == UIConfig.globalModalWaiting)
                {
                    globalModalWaitingWin = child;
                }
            }
        }
        if (globalModalWaitingWin != null)
        {
            if (tips != null)
            {
                globalModalWaitingWin.text = tips;
            }
            else
            {
                globalModalWaitingWin.text = "加载中，请稍后...";
            }

        }
    }


    public static void CloseModalWait()
    {
        GRoot.inst.CloseModalWait();
    }

    #endregion

    #region 文字提示
    public static void ShowTextTip(string tips)
    {
        // Creates a new TextDialog from the Public package on each call, so that package must
        // already be loaded. The component needs at least one transition, and it disposes itself
        // when the first one finishes.
        GComponent tipdialog = GRoot.inst.AddChild(UIPackage.CreateObject("Public", "TextDialog")).asCom;
        tipdialog.asLabel.title = tips;


        tipdialog.GetTransitionAt(0).Play(() =>
        {
            tipdialog.Dispose();

        });
    }

    #endregion



    #region  显示玩家头像

    /// <param name="gObj">gimage对象或者loader对象</param>
    /// <param name="avatar">头像URL，微信头像使用相对路径</param>
    /// <param name="vipLevel">vip等级</param>
    public static void ShowPlayerImg(GComponent gObj, string avatar, int vipLevel = 0)
    {
    }




    #endregion



    #region 其他包资源


    /// <summary>
    /// Keys by the url exactly as given, with no prefix, and passes the callback the last segment
    /// after '/'; for example, UI/Shop yields Shop.
    /// </summary>
    public static void LoaderOtherPack(string url, System.Action<string> callback)
    {
        if (!IsLoadDic.ContainsKey(url))
        {

            if (AppConst.UpdateMode)
            {
                AssetMgr.LoadAssetBundle(url, LoaderOtherPackCom, typeof(AssetBundle), callback);

            }
            else
            {
                AddPackage(url);
                var arrName = url.Split('/');
                string packName = arrName[arrName.Length - 1];
                callback(packName);

            }

        }
        else
        {
            AddPackage(url);
            var arrName = url.Split('/');
            string packName = arrName[arrName.Length - 1];
            callback(packName);

        }


    }

    /// <summary>
    /// 方法描述:移除包
    /// </summary>
    public static void RemoveOtherPackage(string url)
    {
        // Same counting as RemovePackage, but with no /Public exception, and FairyGUI is given the
        // last url segment as the package name.
        if (PackageDic.ContainsKey(url))
        {

              
                int count = PackageDic[url];
                count--;
                PackageDic[url] = count;
                if (count <= 0)
                {
                    string[] arrs = url.Split('/');
                    UIPackage.RemovePackage(arrs[arrs.Length - 1]);
                    PackageDic.Remove(url);
                    IsLoadDic.Remove(url);
                    AssetMgr.RemoveLoad(url);
                }
            
        }

    }

    public static void DelOtherPackage(string url)
    {
        // Unloads at once whatever the remaining count is, dropping every reference that other
        // callers still hold.
        if (PackageDic.ContainsKey(url))
        {
            string[] arrs = url.Split('/');
            UIPackage.RemovePackage(arrs[arrs.Length - 1]);
            PackageDic.Remove(url);
            IsLoadDic.Remove(url);
            AssetMgr.RemoveLoad(url);
        }

    }



    //加载完成
    static void LoaderOtherPackCom(LoaderBytesVO obj)
    {
        AssetBundle bundle = obj.data as AssetBundle;
        string pathName = obj.resName;

        AddPackage(pathName, bundle);
        System.Action<string> callBack = obj.target as System.Action<string>;

        if (callBack != null)
        {
            // The last path segment is taken exactly as in the immediate branches of
            // LoaderOtherPack, so both routes hand the callback the same name.
            var arrName = pathName.Split('/');
            string packName = arrName[arrName.Length - 1];
            callBack(packName);
        }


    }





    #endregion




}
