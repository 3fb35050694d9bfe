/*
 * Lazy singleton startup window from the "UI/Loadingstatic" package with two progress bars. ShowUI
 * stores a loader and a starting progress, then shows the window, and OnShown puts that progress
 * into the bars. A timer registered in the constructor runs every frame. While the window shows
 * and a loader is set, it replaces the bars' value with the loader's progress. Dispose removes the
 * timer, clears the singleton and unloads the package.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using UnityEngine;

///<summary>
///启动界面
///</summary>
public class StaticLoadingWin : Window
{
    LoaderBytesVO loaderBytesVO;
    GProgressBar slider;
    GProgressBar slider2;
    int progress;
    GComponent ui;

    static StaticLoadingWin m_Instance;

    public StaticLoadingWin()
    {
        FairyGUI.UIPackage.AddPackage("UI/Loadingstatic");
        this.contentPane = FairyGUI.UIPackage.CreateObject("Loadingstatic", "LoadingstaticWin").asCom;
        ui = contentPane;
        slider = ui.GetChild("loadprogress").asProgress;
        slider2 = ui.GetChild("loadprogressanim").asProgress;
        // Runs every frame until Dispose removes it.
        Timers.inst.AddUpdate(UpdateTimer);
    }

    /// <summary>
    /// 实列
    /// </summary>
    public static StaticLoadingWin instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new StaticLoadingWin();
            }

            return m_Instance;
        }
    }

    public void ShowUI(string desType, LoaderBytesVO loaderBytesVO = null, int progress = 0)
    {
        // A null loader leaves the bars at the given progress, since the timer then returns before
        // changing them.
        this.loaderBytesVO = loaderBytesVO;
        this.progress = progress;
        this.Show();
    }

    protected override void OnShown()
    {
        showDes();
    }

    void showDes()
    {
        if (slider2 == null)
        {
            return;
        }
        // progress is in the same units as the bars, while the timer scales the loader's progress
        // by 100.
        slider.value = progress;
        slider2.value = progress;
    }
    public void SetBarValue(float value)
    {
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
        // Removing the timer stops per-frame updates to the bars once the window is disposed.
        Timers.inst.Remove(UpdateTimer);
        // Clearing the singleton makes the next access to instance build a new window.
        m_Instance = null;
        FairyGUI.UIPackage.RemovePackage("UI/Loadingstatic");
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
        if (loaderBytesVO == null)
        {
            return;
        }
        // For example, a Progress() of 0.5 sets both bars to 50.
        slider.value = loaderBytesVO.Progress() * 100;
        slider2.value = loaderBytesVO.Progress() * 100;
    }

}
