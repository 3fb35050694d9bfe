/*
 * Holds a FairyGUI component and, when a parent is given, adds it as that parent's child.
 */
using FairyGUI;
using UnityEngine;

/// <summary>
/// UI基类
/// </summary>
public abstract class BaseGComponent
{
    public GComponent ui;

    public void SetUI(GComponent ui,GComponent parentRoot = null)
    {
        this.ui = ui;
        if (parentRoot != null)
        {
            parentRoot.AddChild(this.ui);
        }
    }
}
