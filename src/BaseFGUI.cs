/*
 * Window base class that loads its resources on first show and then builds its content pane.
 * OnInit starts a chain that loads the queued prefabs one at a time, then the queued FairyGUI
 * packages, then the main package. CreatePane then builds the pane, calls InitUI and runs
 * DoShowAnimation, which fires OnShown and the one-shot ShowData callback. The chain moves on by
 * recursion for resources already loaded and through asset-bundle callbacks for the rest, with
 * prefabListIndex and packListIndex recording progress. A Dispose during a pending load only sets
 * isDispose, and the next callback releases what was loaded and rewinds both indexes.
 */
using BaseFramework;
using FairyGUI;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI基类
/// </summary>
public abstract class BaseFGUI : Window
{
    /// <summary>
    /// Component name inside packName, passed to UIPackage.CreateObject in CreatePane.
    /// </summary>
    private string            uiName;

    /// <summary>
    /// Text handed to the shared loading window while the chain runs, when isShowLoading is set.
    /// </summary>
    public string showLoadingInfo = "正在努力加载界面。。";

    public bool isShowLoading = true;

    /// <summary>
    /// Extra packages loaded before the main package, named relative to AppConst.FguiPackPath;
    /// entries are loaded in list order.
    /// </summary>
    private List<string>      packList        = new List<string>();

    /// <summary>
    /// Prefab names loaded first in the chain; each is looked up under a "Prefabs/" prefix.
    /// </summary>
    private List<string>      prefabList      = new List<string>();

    public string             packName;

    public GComponent         ui;

    /// <summary>
    /// Next packList entry to load; it is incremented before the load starts, so the entry in
    /// flight already counts for ReleaseLoaded.
    /// </summary>
    private int               packListIndex   = 0;

    private int               prefabListIndex = 0;

    /// <summary>
    /// Callbacks handed to Timers through this window; only the keys matter, so Dispose can remove
    /// each one.
    /// </summary>
    private HashMap<TimerCallback,bool> timerMap = new HashMap<TimerCallback, bool>();

    /// <summary>
    /// Completion callback from ShowData, invoked once by DoShowAnimation and then cleared.
    /// </summary>
    private Action            showComFun;

    /// <summary>
    /// Set once the content pane exists, by SetUI or CreatePane; Show uses it to choose between
    /// loading and showing directly.
    /// </summary>
    public bool               isInit;
    
    /// <summary>
    /// Set by Dispose and cleared by OnInit; the load callbacks check it to stop the chain.
    /// </summary>
    public bool               isDispose = false;
    
    //--- 公共方法
    public void AddPack(string packName)
    {
        this.packList.Add(packName);
    }

    /// <summary>
    /// 添加预制体
    /// </summary>
    /// <param name="prefabName"></param>
    public void AddPrefab(string prefabName)
    {
        prefabList.Add(prefabName);
    }

    /// <summary>
    /// 设置路径
    /// 显示界面的 路径方式为:包名/界面名
    /// </summary>
    /// <param name="path"></param>
    public void SetUIPath(string packName,string uiName)
    {
        // The parameter shadows the packName field; a null or empty value falls back to the
        // "Component" package.
        this.uiName = uiName;
        if (packName == null || packName == "")
        {
            packName = "Component";
        }
        this.packName = packName;
    }

    /// <summary>
    /// Adopts an already built component, so the load chain is skipped.
    /// </summary>
    public void SetUI(GComponent ui)
    {
        this.ui = ui;
        this.isInit = true;
        // Reassigning runs the setter again, so the "select" child's visibility matches a value
        // set before ui existed.
        this.Select = this.Select;
        InitUI();
    }

    protected virtual void InitUI()
    { 
    }

    //--- 公共方法
    public void ShowData(object obj,Action comFun = null)
    {
        // obj goes into the inherited data field before showing, so InitUI and OnShown can read
        // it.
        this.showComFun = comFun;
        this.data = obj;
        Show();
    }

    /// <summary>
    /// 显示界面
    /// </summary>
    public void Show()
    {
        // Before the pane exists only base.Show runs, which leaves OnInit to the Window base;
        // after a Dispose, OnInit is called here directly so the load chain starts again. Once
        // built, every show replays DoShowAnimation, so OnShown and any pending ShowData callback
        // fire each time.
        if (!this.isInit)
        {
            if (isDispose)
            {
                base.Show();
                OnInit();
                return;
            }
            
            base.Show();
            return;
        }

        base.Show();
        DoShowAnimation();
    }

    /// <summary>
    /// 显示在舞台之上，不用放到Window上,Window会监听ESC
    /// </summary>
    public void ShowStage()
    {
        // Puts the pane's display object straight on the Stage, outside GRoot, and copies GRoot's
        // scale so its size matches windows under GRoot.
        Stage.inst.AddChild(this.ui.displayObject);
        this.ui.scaleX = GRoot.inst.displayObject.scaleX;
        this.ui.scaleY = GRoot.inst.displayObject.scaleY;
    }

    public bool isShow
    {
        get
        {
            // True only while the Window base reports showing and the pane has been built.
            return isShowing && this.isInit;
        }
    }
    

    #region 设置子物体的Index处理
    public void BringDownFront()
    {
        // Index 0 is the bottom of the parent's display order, so this window is drawn behind its
        // siblings.
        this.parent.SetChildIndex(this, 0);
    }

    public void SetChildIndex(int index)
    {
        this.parent.SetChildIndex(this, index);
    }

    public int GetChildIndex()
    {
        return this.parent.GetChildIndex(this);
    }

    #endregion

    protected override void OnInit()
    {
        // Clearing isDispose first lets a window that was disposed load again. A null packName
        // means there is nothing to build, so the chain never starts.
        isDispose = false;
        if (this.packName == null)
        {
            return;
        }
        if (this.isShowLoading)
        {
            GameFGUI<LoadingUIWin>.instance.ShowUI(showLoadingInfo);
        }

        LoadePrefabRes();
    }

    /// <summary>
    /// Walks prefabList from prefabListIndex. A prefab already in PrefabMgr.ResMap is added again
    /// at once and the walk recurses; otherwise the bundle is requested and LoadPrefabListCom
    /// resumes the walk. Example with ["A","B"] and only B cached: A loads asynchronously, its
    /// callback adds B by recursion, and the walk moves on to LoadePaskRes.
    /// </summary>
    public void LoadePrefabRes()
    {
        if (prefabList.Count > prefabListIndex)
        {
            string panelName = "Prefabs/" + prefabList[prefabListIndex];
            prefabListIndex++;
            if (!PrefabMgr.ResMap.ContainsKey(panelName))
            {
                AssetMgr.LoadAssetBundle(panelName, LoadPrefabListCom, typeof(GameObject));
            }
            else
            {
                PrefabMgr.AddRes(panelName);
                LoadePrefabRes();
            }
        }
        else
        {
            LoadePaskRes();
        }
    }

    /// <summary>
    /// Same walk for packList under AppConst.FguiPackPath. Only in UpdateMode is an unloaded
    /// package fetched as an asset bundle and resumed by LoadPackListCom. Otherwise, or when
    /// UIMgr.IsLoadDic already has it, UIMgr.AddPackage adds it at once and the walk recurses. The
    /// end of the list leads to LoadeRes.
    /// </summary>
    public void LoadePaskRes()
    {
        if (packList.Count > packListIndex)
        {
            string panelName = AppConst.FguiPackPath + packList[packListIndex];
            packListIndex++;
            if (!UIMgr.IsLoadDic.ContainsKey(panelName))
            {
                if (AppConst.UpdateMode)
                {
                    AssetMgr.LoadAssetBundle(panelName, LoadPackListCom);
                }
                else
                {
                    UIMgr.AddPackage(panelName);
                    LoadePaskRes();
                }
            }
            else
            {
                UIMgr.AddPackage(panelName);
                LoadePaskRes();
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
        // A missing asset is only logged; the result is still recorded and the chain carries on.
        if (obj.data == null)
        {
            DebugKit.LogError("找不到ui资源" + obj.resName);
        }
        PrefabMgr.AddRes(obj.resName, obj);
        
        // Disposed while loading: the loading window is hidden and what the chain counted, this
        // prefab included, is released instead of loading further.
        if (this.isDispose)
        {
            if (this.isShowLoading)
            {
                GameFGUI<LoadingUIWin>.instance.Hide();
            }
            ReleaseLoaded();
        }
        else
        {
            LoadePrefabRes();
        }
    }
    
    /// <summary>
    /// 资源包加载完成
    /// </summary>
    /// <param name="obj"></param>
    void LoadPackListCom(LoaderBytesVO obj)
    {
        
            // A result that is not an AssetBundle is logged and no package is added, but the chain
            // still continues.
            AssetBundle assetBundle = obj.data as AssetBundle;
            if (assetBundle == null)
            {
                Debug.LogError("找不到ui资源" + obj.resName);
            }
            else
            {
                UIMgr.AddPackage(obj.resName, assetBundle);
            }

            if (this.isDispose)
            {
                if (this.isShowLoading)
                {
                    GameFGUI<LoadingUIWin>.instance.Hide();
                }
                // Disposed while loading: what the chain added, the package just added included, is
                // removed and the chain stops, so no pane is created.
                ReleaseLoaded();
            }
            else
            {
                LoadePaskRes();
            }
    }

    //公共加载方法
    private void LoadeRes()
    {
        // The main package is the last step. When UIMgr already knows it, it is added again and
        // the pane is built at once. Outside UpdateMode it is added synchronously. In UpdateMode
        // LoadPackCom builds the pane after the bundle arrives. The loading window is hidden
        // before each build.
        string panelName = AppConst.FguiPackPath + this.packName;

        if (UIMgr.IsLoadDic.ContainsKey(panelName))
        {
            UIMgr.AddPackage(panelName);
            if (this.isShowLoading)
            {
                GameFGUI<LoadingUIWin>.instance.Hide();
            }
            CreatePane();
            return;
        }

        if (AppConst.UpdateMode)
        {
            AssetMgr.LoadAssetBundle(panelName, LoadPackCom);
        }
        else
        {
            if (this.isShowLoading)
            {
                GameFGUI<LoadingUIWin>.instance.Hide();
            }
            UIMgr.AddPackage(panelName);
            CreatePane();
        }
    }

    void LoadPackCom(LoaderBytesVO obj)
    {
        if (this.isShowLoading)
        {
            GameFGUI<LoadingUIWin>.instance.Hide();
        }
        AssetBundle assetBundle = obj.data as AssetBundle;
        if (assetBundle == null)
        {
            Debug.LogError("找不到ui资源" + obj.resName);
        }
        else
        {
            UIMgr.AddPackage(obj.resName, assetBundle);
        }

        // Disposed during the main load: the main package just added is removed here, since
        // ReleaseLoaded only covers the two lists.
        if (this.isDispose)
        {
            UIMgr.RemovePackage(obj.resName);
            ReleaseLoaded();
        }
        else
        {
            CreatePane();
        }
    }

    /// <summary>
    /// Disposed while loading: releases the prefabs and packages the chain has added (those before
    /// prefabListIndex and packListIndex) and rewinds it, so the next Show loads both lists again.
    /// </summary>
    private void ReleaseLoaded()
    {
        // With prefabListIndex 2, the first two prefabList entries are removed, the second being
        // the one whose callback triggered the release.
        for (int i = 0; i < this.prefabListIndex; i++)
        {
            PrefabMgr.RemoveRes(AppConst.PrefabsPath + this.prefabList[i]);
        }
        for (int i = 0; i < this.packListIndex; i++)
        {
            UIMgr.RemovePackage(AppConst.FguiPackPath + this.packList[i]);
        }
        this.packListIndex = 0;
        this.prefabListIndex = 0;
    }

    /// <summary>
    /// Builds the pane from the main package, repeats the steps of SetUI, then runs the show hooks;
    /// every path through the chain ends here unless the window was disposed.
    /// </summary>
    private void CreatePane()
    {
        this.contentPane = UIPackage.CreateObject(packName, uiName).asCom;
        this.ui = contentPane;
        this.isInit = true;
        this.Select = this.Select;
        InitUI();
        DoShowAnimation();
    }

    protected virtual void DoShowAnimation()
    {
        // Hook order: OnShown first, then the ShowData callback, which is cleared so a later plain
        // Show does not run it again.
        OnShown();
        if (this.showComFun != null)
        {
            this.showComFun();
            this.showComFun = null;
        }
    }

    protected virtual void OnShown()
    {
    }

    //--- 基础公共方法

    public void AddUpdate(TimerCallback callback)
    {
        // Recording the callback lets Dispose take it out of Timers.
        timerMap.Put(callback,true);
        Timers.inst.AddUpdate(callback);
    }

    public void AddTimer(float interval, int repeat, TimerCallback callback)
    {
        timerMap.Put(callback, true);
        Timers.inst.Add(interval, repeat, callback);
    }

    public void SetTimerOut(float interval, TimerCallback callback)
    {
        timerMap.Put(callback, true);
        // A repeat count of 1 makes this a one-shot timeout, still recorded for Dispose.
        Timers.inst.Add(interval, 1, callback);
    }

    public void RemoveTimer(TimerCallback callback)
    {
        // Timers.inst.Remove runs even for a callback not recorded here.
        if (timerMap.ContainsKey(callback))
        {
            timerMap.Remove(callback);
        }
        Timers.inst.Remove(callback);
    }

    //释放销毁
    public virtual void Dispose()
    {
        // Timers recorded by this window are cancelled first, on both paths below.
        if (this.timerMap.Count > 0)
        {
            var tempList = this.timerMap.GetKeyList();
            foreach (TimerCallback call in tempList)
            {
                RemoveTimer(call);
            }
        }
        
        if (!this.isInit)
        {
            // Not yet built: the flag alone makes the pending load callback release what the chain
            // loaded.
            isDispose = true;
            return;
        }

        isDispose = true;
        // Clearing isInit makes the next Show load and build again.
        this.isInit = false;
        if (this.ui != null)
        {
            this.ui.Dispose();
        }
        
        // Every queued prefab and package is released by name, whatever the indexes hold, because
        // a built window loaded them all.
        for (int i = 0; i < this.prefabList.Count; i++)
        {
            PrefabMgr.RemoveRes(AppConst.PrefabsPath + this.prefabList[i]);
        }
       
        for (int i = 0; i < this.packList.Count; i++)
        {
            UIMgr.RemovePackage(AppConst.FguiPackPath + this.packList[i]);
        }
       

        if (this.packName == null)
        {
            return;
        }

        UIMgr.RemovePackage(AppConst.FguiPackPath + this.packName);

        this.packListIndex = 0;
        this.prefabListIndex = 0;
    }

    public bool IsOpen()
    {
        // Unlike isShow, this checks the visible flag rather than the Window's showing state.
        if (this.isInit && this.visible)
        {
            return true;
        }
        return false;
    }
    
    //--- 判断一个对象是否在该界面
    public GObject GetGObject(string name, GComponent uiObj = null)
    {
        // An explicit uiObj is searched instead of ui; with neither, the result is null. Example:
        // GetText("title") looks up "title" in ui and returns null both when the child is missing
        // and when ui is not built.
        if (uiObj != null)
        {
            return uiObj.GetChild(name);
        }
        if (ui == null)
        {
            return null;
        }
        return ui.GetChild(name);
    }

    public GGroup GetGroup(string name, GComponent uiObj = null)
    {
        var target = GetGObject(name, uiObj);
        if (target == null)
        {
            return null;
        }
        return target.asGroup;
    }
    
    public GTextField GetText(string name, GComponent uiObj = null)
    {
        var target = GetGObject(name, uiObj);
        if (target == null)
        {
            return null;
        }
        return target.asTextField;
    }
    
    public GTextInput GetInputField(string name, GComponent uiObj = null)
    {
        var target = GetGObject(name, uiObj);
        if (target == null)
        {
            return null;
        }
        return target.asTextInput;
    }

    public GImage GetImage(string name = null, GComponent uiObj = null)
    {
        var target = GetGObject(name, uiObj);
        if (target == null)
        {
            return null;
        }
        return target.asImage;
    }

    public GLoader GetLoader(string name = null, GComponent uiObj = null)
    {
        var target = GetGObject(name, uiObj);
        if (target == null)
        {
            return null;
        }
        return target.asLoader;
    }

    public GButton GetButton(string name = null, GComponent uiObj = null)
    {
        var target = GetGObject(name, uiObj);
        if (target == null)
        {
            return null;
        }
        return target.asButton;
    }

    public GList GetList(string name = null, GComponent uiObj = null)
    {
        var target = GetGObject(name, uiObj);
        if (target == null)
        {
            return null;
        }
        return target.asList;
    }

    public GComponent GetComponent(string name = null, GComponent uiObj = null)
    {
        var target = GetGObject(name, uiObj);
        if (target == null)
        {
            return null;
        }
        return target.asCom;
    }

    /// <summary>
    /// 获取子物体
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public GObject GetChild(string name = null)
    {
        return ui.GetChild(name);
    }

    public Transition GetTransition(string name)
    {
        return ui.GetTransition(name);
    }

    public GObject GetChildAt(int index)
    {
        return ui.GetChildAt(index);
    }

    public GGraph GetGraph(string name = null, GComponent uiObj = null)
    {
        var target = GetGObject(name, uiObj);
        if (target == null)
        {
            return null;
        }
        return target.asGraph;
    }
    
    public Controller GetController(string name = null)
    {
        // Before the pane exists the controller is looked up on the Window itself.
        if (ui == null)
        {
            return base.GetController(name);
        }
        return ui.GetController(name);
    }

    public void AddClick(string btnPathName,GComponent uiObj)
    {
        AddClick(btnPathName,null,uiObj);
    }

    //--- 添加按钮事件
    public void AddClick(string btnPathName, Action<GObject> clickFun = null, GComponent uiObj = null)
    {
        // Each call adds another listener. The handler captures target and clickFun: with a
        // callback it is called with the clicked object, without one the virtual OnClick receives
        // it. A missing child is logged and nothing is added.
        var target = GetGObject(btnPathName, uiObj);
        if (target == null)
        {
            Debug.LogError("找不到buttion_" + btnPathName);
            return;
        }
        target.onClick.Add(() => {
            if (clickFun != null)
            {
                clickFun(target);
            }
            else
            {
                OnClick(target);
            }
        });
    }

    protected virtual void OnClick(GObject b)
    {
        
    }

    /// <summary>
    /// Callback for clicks anywhere on the pane, called with this window.
    /// </summary>
    Action<BaseFGUI> UiClickFun;

    public void AddUiClick(Action<BaseFGUI> clickFun)
    {
        // The callback is stored even when ui is null, but the listener is attached only when the
        // pane already exists.
        this.UiClickFun = clickFun;
        if (this.ui == null)
        {
            return;
        }
        this.ui.onClick.Add(OnUIClick);
    }

    public void RemoveUiClick()
    {
        if (this.ui == null)
        {
            return;
        }

        // Detaches only when a callback was set; UiClickFun itself is kept.
        if (this.UiClickFun == null)
        {
            return;
        }
        
        this.ui.onClick.Remove(OnUIClick);
    }
    
    private void OnUIClick(object b)
    {
        if (this.UiClickFun != null)
        {
            this.UiClickFun(this);
        }
    }

    /// <summary>
    /// Selection flag, applied to the visibility of a child named "select" whenever ui exists.
    /// </summary>
    bool m_select = false;
    
    public bool Select
    {
        get
        {
            return m_select;
        }
        set
        {
            this.m_select = value;
            if (ui != null)
            {
                var tempObj = GetGObject("select");
                if (tempObj != null)
                {
                    tempObj.visible = m_select;
                }
            }
        }
    }
}
