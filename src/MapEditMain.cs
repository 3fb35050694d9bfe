/*
 * Registers the editor's UI packages, loads every saved map into the manager's cache, then opens
 * the editor window.
 */
using UnityEngine;
using FairyGUI;

public class MapEditMain : MonoBehaviour
{
	void Start()
	{
        //加载包
        UIPackage.AddPackage("Fairy/Public");    //公共资源
        UIPackage.AddPackage("Fairy/MapTiled");  //平铺地图素材
        UIPackage.AddPackage("Fairy/MapImage");  //整图地图素材
        UIPackage.AddPackage("Fairy/MapEdit");   //编辑界面

        MapEditMgr.getAllMap();
        new MapEditWin().Show();
	}

	void Update()
	{
	
	}
}
