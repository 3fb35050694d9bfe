/*
 * Login window singleton: the constructor queues the "Public" package and the main component, and
 * InitUI selects a controller page and routes one button to OnClick.
 */
using FairyGUI;
using UnityEngine;

/// <summary>
/// UI视图
/// 
/// 一级UI界面资源加乘
/// </summary>
public class FguiWin : GameFGUI<FguiWin>
{
    public FguiWin()
    {
        AddPack("Public");
        
        SetUIPath("MahjongLogin", "MahjongLoginWin");
    }

    protected override void InitUI()
    {
        ui.GetController("loginState").SetSelectedPage("winDebug");

        // No callback is given, so clicks reach OnClick.
        AddClick("wechatBtn");
    }

    protected void OnClick2(GButton b)
    {
        Debug.Log(b.name);

        // Toggles c1 between "aaa" and "bbb"; any other page goes to "aaa".
        if (GetController("c1").selectedPage == "aaa")
        {
            GetController("c1").SetSelectedPage("bbb");
        }
        else
        {
            GetController("c1").SetSelectedPage("aaa");
        }
    }
    protected override void OnClick(GObject b)
    {
        Debug.Log(b.name);


        if (b.name == "wechatBtn")
        {
            string accStr = (GetInputField("accountText").text);
            Debug.Log(accStr);
            // An empty account text is logged and the click stops there.
            if (accStr == null || accStr=="")
            {
                Debug.Log("帐号不能为空");
                return;
            }
            
        }
    }

    protected override void OnShown()
    {
    }
}
