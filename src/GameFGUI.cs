/*
 * Per-type lazy singleton over BaseFGUI: each T gets one instance, created with new T() on first
 * access to instance.
 */
using BaseFramework;
using FairyGUI;
using UnityEngine;

/// <summary>
/// UI基类
/// </summary>
public abstract class GameFGUI<T> : BaseFGUI where T : new()
{
    /// <summary>
    /// 实例
    /// </summary>
    private static T m_Instance;
    public static T instance
    {
        get
        {
            if (GameFGUI<T>.m_Instance == null)
            {
                GameFGUI<T>.m_Instance = new T();
            }
            return GameFGUI<T>.m_Instance;
        }
    }

    public void LoaderPack(string packName)
    {
        // These go to UIPackage directly, not through UIMgr's bookkeeping.
        UIPackage.AddPackage(AppConst.FguiPackPath + packName);
    }

    public void RemovePackage(string packName)
    {
        UIPackage.RemovePackage(AppConst.FguiPackPath + packName);
    }

    public void AddCloseButton(string btnName = "closeBtn")
    {
        // The button is found only once ui exists, so call this from InitUI or later; the Window
        // base hides the window when closeButton is clicked.
        var tempObj = GetGObject(btnName);
        if (tempObj != null)
        {
            this.closeButton = tempObj;
        }
    }
}
