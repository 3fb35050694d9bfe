/*
 * Lazy singleton window that shows a logo from the "UI/LoadingShowLogo" package. ShowLogo stores a
 * callback and shows the window. The callback runs only when Dispose is called, not when the
 * window appears. Dispose also clears the singleton and unloads the package, so the next access
 * builds a fresh window.
 */
using System;
using FairyGUI;
using UnityEngine;
using UnityEngine.UI;


///<summary>
///展示logo窗口
///</summary>
public class ShowLogoWin : Window
{
    GProgressBar slider;
    int progress;
    GComponent ui;
    static ShowLogoWin m_Instance;
    Action showComFun;
    public ShowLogoWin()
    {

        UIPackage.AddPackage("UI/LoadingShowLogo");
        this.contentPane = UIPackage.CreateObject("LoadingShowLogo", "ShowLogoWin").asCom;
        ui = contentPane;
    }

    public static ShowLogoWin instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new ShowLogoWin();
            }

            return m_Instance;
        }
    }
    ///<summary>
    ///显示的时候回调事件
    ///</summary>
    protected override void OnShown()
    {

    }

    public  void Dispose()
    {
        // ui is null after the first Dispose, so later calls return early and the callback runs at
        // most once per window.
        if (ui == null)
        {
            return;
        }
        base.Dispose();
        ui = null;
        // Clears the singleton before the callback runs, so the callback can create a fresh window
        // through instance.
        m_Instance = null;
        if (showComFun != null)
        {
            showComFun();
        }
        FairyGUI.UIPackage.RemovePackage("UI/LoadingShowLogo");
    }

    public void ShowLogo(Action a)
    {
        showComFun = a;
        this.Show();
    }

    //设置窗口显示在最顶层
    public static void SetIndex()
    {
        if (m_Instance == null || m_Instance.parent == null) return;
        // The last child index is drawn above its siblings.
        m_Instance.parent.SetChildIndex(m_Instance, m_Instance.parent.numChildren - 1);
    }
}
