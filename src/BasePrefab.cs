/*
 * Scene object that loads its prefabs from asset bundles and, on first show, instantiates a main
 * prefab under its own GameObject. OnInit walks prefabList one entry at a time, recursing for
 * prefabs already in PrefabMgr.ResMap and resuming from LoadPrefabListCom otherwise. LoadeRes then
 * loads the main prefab at pathUrl, and CreatePane instantiates it, calls InitUI and shows it. A
 * Dispose during loading only sets isDispose, and the next callback releases what was counted. An
 * optional loadingWin shows progress over the list size plus one for the main prefab.
 */
using BaseFramework;
using FairyGUI;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI基类
/// </summary>
public abstract class BasePrefab : PrefabObject
{
    /// <summary>
    /// Off by default; progress is shown only when this is set and loadingWin is assigned.
    /// </summary>
    public bool isShowLoading = false;

    public LuaLoadingWin      loadingWin;

    public string             pathUrl;

    public string             objName;

    /// <summary>
    /// Layer name passed to PrefabMgr.ShowView on each show; null skips that call.
    /// </summary>
    public string             layer;

    public string             showLoadingInfo = "正在努力加载资源。。";

    private List<string>      prefabList      = new List<string>();

    public PrefabObject       ui;

    private int               prefabListIndex = 0;

    private HashMap<TimerCallback, bool> timerMap = new HashMap<TimerCallback, bool>();

    /// <summary>
    /// Cache of wrappers for named children of ui, filled by GetGameObject and cleared by Dispose.
    /// </summary>
    private HashMap<string, PrefabObject> prefabObjectMap = new HashMap<string, PrefabObject>();

    private Action showComFun;

    public bool isInit;
    
    public bool isDispose = false;

    public void AddPrefab(string prefabName)
    {
        // Linear duplicate check, so each name appears once in the list and loads once per chain.
        for (int i = 0; i < prefabList.Count; i++)
        {
            if (prefabList[i] == prefabName)
            {
                return;
            }
        }
        prefabList.Add(prefabName);
    }

    public void ClsPrefabList()
    {
        prefabList.Clear();
    }

    /// <summary>
    /// 设置路径
    /// </summary>
    /// <param name="path"></param>
    public void SetPath(string path,string objName = null)
    {
        this.pathUrl = path;

        this.objName = objName;

        // Replaces this object's GameObject with a new empty one, which the main prefab is later
        // parented under.
        InitPrefab(null);

        if (objName != null)
        {
            this.gameObject.name = objName;
        }
        else
        {
            // Without objName the last path segment names it: "ui/bag/BagView" gives "BagView".
            if (this.pathUrl != null)
            {
                string[] paths = this.pathUrl.Split('/');
                this.gameObject.name = paths[paths.Length - 1];
            }
        }
    }

    /// <summary>
    /// Wraps an existing GameObject as ui, so no loading is needed and Show shows it at once.
    /// </summary>
    public void SetPrefab(GameObject gameObject)
    {
        InitPrefab(null);

        this.objName = gameObject.name;
        this.gameObject.name = gameObject.name;
        this.ui = new PrefabObject();
        this.ui.SetPrefab(gameObject);
        this.isInit = true;
        InitUI();
    }

    protected virtual void InitUI()
    { 
    }

    //--- 公共方法
    public void ShowData(object obj,Action comFun = null)
    {
        this.showComFun = comFun;
        this.data = obj;
        Show();
    }

    public void Show()
    {
        // Before the main prefab exists, Show starts the load chain and CreatePane shows at its
        // end; afterwards it only shows.
        if (!this.isInit)
        {
            OnInit();
            return;
        }
        _shown();
    }
    private void OnInit()
    {
        isDispose = false;
        if (this.pathUrl == null)
        {
           
            return;
        }

        if (this.isShowLoading && this.loadingWin != null)
        {
            // The total passed is the list size plus one for the main prefab, starting at 0.
            this.loadingWin.ShowUI(this.showLoadingInfo, this.prefabList.Count + 1,0);
        }

        LoadePrefabRes();
    }
    private void _shown()
    {
        // Hook order: layer placement, activation, OnShown, then the one-shot ShowData callback.
        if (this.layer != null)
        {
            PrefabMgr.ShowView(this,this.layer);
        }
        
        visible = true;
        OnShown();
        if (this.showComFun != null)
        {
            this.showComFun();
            this.showComFun = null;
        }
    }

    public void LoadePrefabRes()
    {
        if (prefabList.Count > prefabListIndex)
        {
            string panelName = AppConst.PrefabsPath + prefabList[prefabListIndex];
            // Incremented before the load, so the prefab in flight counts for ReleaseLoaded.
            prefabListIndex++;
            if (!PrefabMgr.ResMap.ContainsKey(panelName))
            {
                LoaderBytesVO prefabLoader = AssetMgr.LoadAssetBundle(panelName, LoadPrefabListCom, typeof(GameObject));
                if (this.isShowLoading && this.loadingWin != null)
                {
                    // The loader and the count done so far feed the loading window's progress.
                    this.loadingWin.UpdataDes(prefabLoader, this.prefabListIndex);
                }
            }
            else
            {
                PrefabMgr.AddRes(panelName);
                LoadePrefabRes();
            }
        }
        else
        {
            LoadeRes();
        }
    }

    /// <summary>
    /// prefab资源加载完成
    /// </summary>
    /// <param name="obj"></param>
    void LoadPrefabListCom(LoaderBytesVO obj)
    {
        if (obj.data == null)
        {
            DebugKit.LogError("找不到Prefab资源" + obj.resName);
        }
        PrefabMgr.AddRes(obj.resName, obj);

        // Disposed while loading: every prefab the chain counted, the one just added included, is
        // released and the chain stops, so no pane is created.
        if (this.isDispose)
        {
            if (this.isShowLoading && this.loadingWin != null)
            {
                this.loadingWin.Hide();
            }
            ReleaseLoaded();
        }
        else
        {
            LoadePrefabRes();
        }
    }
    //公共加载方法
    private void LoadeRes()
    {
        string panelName = AppConst.PrefabsPath + this.pathUrl;
        // A main prefab already loaded is added again and built at once, with no callback.
        if (PrefabMgr.ResMap.ContainsKey(panelName))
        {
            PrefabMgr.AddRes(panelName);
            if (this.isShowLoading && this.loadingWin != null)
            {
                this.loadingWin.Hide();
            }
            CreatePane();
            return;
        }
        LoaderBytesVO resLoader = AssetMgr.LoadAssetBundle(panelName, LoadPackCom, typeof(GameObject));
        if (this.isShowLoading && this.loadingWin != null)
        {
            this.loadingWin.UpdataDes(resLoader, this.prefabListIndex);
        }
    }

    void LoadPackCom(LoaderBytesVO obj)
    {
        if (this.isShowLoading && this.loadingWin != null)
        {
            this.loadingWin.Hide();
        }
        
        if (obj.data == null)
        {
            DebugKit.LogError("找不到Prefab资源" + obj.resName);
        }

        PrefabMgr.AddRes(obj.resName, obj);

        if (this.isDispose)
        {
            // The main prefab just added is removed here; ReleaseLoaded covers only the list.
            PrefabMgr.RemoveRes(obj.resName);
            ReleaseLoaded();
        }
        else
        {
            CreatePane();
        }
    }

    /// <summary>
    /// Disposed while loading: releases the queued prefabs the chain has counted (those before
    /// prefabListIndex) and rewinds it, so the next Show loads the whole list again.
    /// </summary>
    private void ReleaseLoaded()
    {
        for (int i = 0; i < this.prefabListIndex; i++)
        {
            PrefabMgr.RemoveRes(AppConst.PrefabsPath + this.prefabList[i]);
        }
        this.prefabListIndex = 0;
    }

    private void CreatePane()
    {
        if (this.isShowLoading && this.loadingWin != null)
        {
            // The loading window is disposed, not hidden, once the pane is built.
            this.loadingWin.Dispose();
        }
        
        this.ui = new PrefabObject();
        // PrefabMgr builds the instance from pathUrl, and it is parented under this object's
        // GameObject.
        this.ui.SetPrefab(PrefabMgr.CreatePrefab(pathUrl));
        PrefabMgr.AddChild(this.ui,this);
       
        this.isInit = true;
        this.InitUI();

        _shown();
    }

    public virtual void Hide()
    {
        visible = false;
    }

    protected virtual void OnShown()
    {
    }

    //--- 基础公共方法

    public void AddUpdate(TimerCallback callback)
    {
        timerMap.Put(callback,true);
        Timers.inst.AddUpdate(callback);
    }

    public void AddTimer(float interval, int repeat, TimerCallback callback)
    {
        timerMap.Put(callback, true);
        Timers.inst.Add(interval, repeat, callback);
    }

    /// <summary>
    /// Recorded in timerMap, so Dispose cancels a pending timeout.
    /// </summary>
    public void SetTimerOut(float interval, TimerCallback callback)
    {
        timerMap.Put(callback, true);
        Timers.inst.Add(interval, 1, callback);
    }

    public void RemoveTimer(TimerCallback callback)
    {
        if (timerMap.ContainsKey(callback))
        {
            timerMap.Remove(callback);
        }
        Timers.inst.Remove(callback);
    }

    //释放销毁
    public virtual void Dispose()
    {
        // The child cache is cleared on both paths.
        prefabObjectMap.Clear();

        // Not yet built: the flag alone makes the pending load callback release what the chain
        // loaded and stop.
        if (!this.isInit)
        {
            this.isDispose = true;
            return;
        }

        this.isDispose = true;
        // Clearing isInit makes the next Show load and build again.
        this.isInit = false;
        if (this.ui != null)
        {
            this.ui.Destroy();
            this.ui = null;
        }

        // Timers are cancelled only on this built path, after ui is destroyed.
        if (this.timerMap.Count > 0)
        {
            var tempList = this.timerMap.GetKeyList();
            foreach (TimerCallback call in tempList)
            {
                RemoveTimer(call);
            }
        }

        // Every queued prefab and then the main prefab are released by name, since a built object
        // loaded them all.
        for (int i = 0; i < this.prefabList.Count; i++)
        {
            PrefabMgr.RemoveRes(AppConst.PrefabsPath + this.prefabList[i]);
        }

        if (this.pathUrl == null)
        {
            return;
        }

        PrefabMgr.RemoveRes(AppConst.PrefabsPath + this.pathUrl);

        this.prefabListIndex = 0;
    }

    //--- GameObject访问
    private PrefabObject GetGameObject(string name)
    {
        if (ui==null)
        {
            return null;
        }
        // A null name returns ui itself.
        if (name==null)
        {
            return ui;
        }
        PrefabObject obj = null;

        if (prefabObjectMap.ContainsKey(name))
        {
            obj = prefabObjectMap.Get(name);
            if (obj.gameObject != null)
            {
                return obj;
            }
            // Destroyed: only a live child of that name is returned.
            obj = null;
        }
        
        // Transform.Find accepts a slash path such as "bag/icon", and the wrapper is cached under
        // that same string.
        GameObject trans = ui.GetChild(name);
        if (trans != null)
        {
            obj = new PrefabObject(trans);
            prefabObjectMap.Put(name, obj);
        }
        return obj;
    }

    public void AddChild(PrefabObject prefab)
    {
        // With ui built, children go under it; before that, under this object's own GameObject.
        if (this.ui != null)
        {
            this.ui.AddChild(prefab);
        }
        else
        {
            base.AddChild(prefab);
        }
    }

    public void AddChild(GameObject prefab)
    {
        if (this.ui != null)
        {
            this.ui.AddChild(prefab);
        }
        else
        {
            base.AddChild(prefab);
        }
    }


    public PrefabObject GetChild(string name)
    {
        return GetGameObject(name);
    }

    public PrefabObject DestroyChild(string name)
    {
        // The cache entry is dropped so a later lookup finds a fresh child; the returned wrapper
        // still points at the destroyed object.
        PrefabObject trans = GetGameObject(name);
        if (trans != null)
        {
            trans.Destroy();
            prefabObjectMap.Remove(name);
        }
        return trans;
    }
}
