/*
 * Startup window for the resource update, built from the "UI/LoadingResStatic" package with
 * "UI/Loadingstatic" also loaded. It shows progress bars, info, size and speed text, plus four
 * hidden popups: update failed, confirm update, no network and bad server. Button handlers call
 * AssetMgr to run InitLoadFiles again or to start the download, or open the AppConst download and
 * official URLs. A per-frame timer copies the loader's progress into both bars while the window is
 * showing and a loader is set. Dispose stops the timer, clears the singleton and unloads the
 * package.
 */
using BaseFramework;
using FairyGUI;
using System;
using System.Collections.Generic;
using UnityEngine;

///<summary>
///启动界面
///</summary>
public class StaticLoadingResWin : Window
{
    LoaderBytesVO loaderBytesVO;
    GProgressBar slider;
    GProgressBar slider2;
    int progress;
    GComponent ui;
    GTextField loadLabInfoTxt;
    GTextField loadLabSizeTxt;
    GTextField loadLabSpeedTxt;
    /// <summary>
    /// Held until OnShown, because the text field is only written when the window appears.
    /// </summary>
    string loadLabInfoSt = "";

    GComponent updateFailureWindow;
    GComponent sureUpdateWindow;
    GComponent noNetWindow;
    GComponent badServerWindow;


    static StaticLoadingResWin m_Instance;

    public StaticLoadingResWin()
    {
        UIPackage.AddPackage("UI/Loadingstatic");
        UIPackage.AddPackage("UI/LoadingResStatic");
        this.contentPane = UIPackage.CreateObject("LoadingResStatic", "UpdateResWin").asCom;
        ui = contentPane;
        slider = ui.GetChild("loadprogress").asProgress;
        slider2 = ui.GetChild("loadprogressanim").asProgress;
        loadLabInfoTxt = ui.GetChild("load_lab_info").asTextField;
        loadLabSizeTxt = ui.GetChild("load_lab_size").asTextField;
        loadLabSpeedTxt = ui.GetChild("load_lab_speed").asTextField;
        loadLabInfoTxt.text = "";
        loadLabSizeTxt.text = "";
        loadLabSpeedTxt.text = "";

        updateFailureWindow = ui.GetChild("updateFailureWindow").asCom;
        updateFailureWindow.visible = false;

        sureUpdateWindow = ui.GetChild("sureUpdateWindow").asCom;
        sureUpdateWindow.visible = false;

        noNetWindow = ui.GetChild("noNetWindow").asCom;
        noNetWindow.visible =false;

        badServerWindow = ui.GetChild("badServerWindow").asCom;
        badServerWindow.visible = false;

        // Called every frame until Dispose removes it.
        Timers.inst.AddUpdate(UpdateTimer);

        updateFailureWindow.GetChild("btn_fail_sure").asButton.onClick.Add(OnUpdateFailedClick);
        badServerWindow.GetChild("btn_bserver_sure").asButton.onClick.Add(OnVdataFailedClick);
        badServerWindow.GetChild("btn_Official").asButton.onClick.Add(OnOfficialUrl);
        sureUpdateWindow.GetChild("btn_update_sure").asButton.onClick.Add(OnSureClick);

        ui.GetChild("title").asTextField.text = "V" + Application.version;

    }

    //更新资源更新失败
    public void OnUpdateFailed(string aaa)
    {
        // The message argument is not shown; the popup keeps its own text.
        updateFailureWindow.visible = true;
    }

    //点击更新失败窗口的确定按钮
    void OnUpdateFailedClick(object b)
    {
        updateFailureWindow.visible = false;
        // Hides the popup, then runs the file-loading step again through AssetMgr.
        AssetMgr.InitLoadFiles();
    }

    //获取VDATA失败
    public void OnUpdateErrFailed(string aaa)
    {
        badServerWindow.visible = true;
        // The bad-server popup puts the passed message in its title. Its buttons only open URLs
        // and never hide the popup.
        badServerWindow.GetChild("title").asTextField.text = aaa;
    }

    //点击VDATA失败窗口的确定按钮
    void OnVdataFailedClick(object b)
    {
        Debug.Log("DownUrl==" + BaseFramework.AppConst.DownUrl);
        Application.OpenURL(BaseFramework.AppConst.DownUrl);
    }
    void OnOfficialUrl(object b)
    {
        Debug.Log("OfficialUrl==" + BaseFramework.AppConst.OfficialUrl);
        Application.OpenURL(BaseFramework.AppConst.OfficialUrl);
    }
    //控制界面显示总资源和修复出来弹出一个界面
    public void UpdateAllSize(string allSizeStr)
    {
        sureUpdateWindow.visible = true;
        // The text says the connection is not Wi-Fi, but no network check happens here. The
        // download waits until the confirm button is clicked.
        sureUpdateWindow.text = "检测到新版本:" + allSizeStr + "\r当前不是WIFI网络确定继续更新";
    }

    void OnSureClick(object b)
    {
        sureUpdateWindow.visible = false;
        // Starts the download only after the user confirms.
        AssetMgr.BeginDownload();
    }

    /// <summary>
    /// 实列
    /// </summary>
    public static StaticLoadingResWin instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new StaticLoadingResWin();
            }

            return m_Instance;
        }
    }

    public void ShowUI(string desType, int progress = 0)
    {
        this.progress = progress;
        loadLabInfoSt = desType;
        this.Show();
    }

    protected override void OnShown()
    {
        // Applies the text and progress stored by ShowUI.
        loadLabInfoTxt.text = loadLabInfoSt;
        this.SetBarValue(progress);
    }

    public void ShowMessage(string msg)
    {
        // Each Show method returns early after Dispose has set ui to null.
        if (ui == null) return;
        loadLabInfoTxt.text = msg;
    }
    public void ShowSize(string msg)
    {
        if (ui == null) return;
        loadLabSizeTxt.text = "本次更新:" + msg;
    }
    public void ShowSpeed(string msg)
    {
        if (ui == null) return;
        loadLabSpeedTxt.text = msg;
    }

    public void ShowVData(string msg)
    {
        if (ui == null) return;
        ui.text = msg;
    }

    public void SetBarValue(float value)
    {
        // Only slider2 is checked, but both bars are set.
        if (slider2 == null)
        {
            return;
        }
        slider.value = value;
        slider2.value = value;
    }

    public void Dispose()
    {
        if (ui == null)
        {
            return;
        }
        base.Dispose();
        ui = null;
        Timers.inst.Remove(UpdateTimer);
        m_Instance = null;
        // Only "UI/LoadingResStatic" is removed here; "UI/Loadingstatic" stays loaded.
        FairyGUI.UIPackage.RemovePackage("UI/LoadingResStatic");
    }
    ///<summary>
    ///显示进度
    ///</summary>
    public void ShowProgress(LoaderBytesVO loaderBytesVO)
    {
        // The timer reads this loader every frame and overwrites any value set through
        // SetBarValue.
        this.loaderBytesVO = loaderBytesVO;
    }
    void UpdateTimer(object obj)
    {
        if (ui == null)
        {
            return;
        }
        if (!isShowing)
        {
            return;
        }
        if (loaderBytesVO == null || slider == null || slider2 == null)
        {
            return;
        }
        // Progress() is multiplied by 100, so 0.25 shows as 25 on both bars.
        slider.value = loaderBytesVO.Progress() * 100;
        slider2.value = loaderBytesVO.Progress() * 100;
    }
    //设置窗口显示在最顶层
    public static void SetIndex()
    {
        if (m_Instance == null || m_Instance.parent == null) return;
        m_Instance.parent.SetChildIndex(m_Instance, m_Instance.parent.numChildren - 1);
    }
}
