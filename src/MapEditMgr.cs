/*
 * Holds the current map and all saved maps in static state, and saves or loads maps as UTF-8 JSON
 * files named by map id under Resources/MapData. writeMapVOFile converts one map through JsonUtil
 * and writes its file; getAllMap rebuilds allMapDic from every .bytes file below that folder.
 */
using UnityEngine;
using FairyGUI;
using System.IO;
using System;
using System.Text;
using System.Collections.Generic;

public class MapEditMgr
{
    /// <summary> 当前地图数据 </summary>
    public static MapVO cMapVO = null;
  
    public  static Dictionary<string, GComponent> elementDic = new Dictionary<string, GComponent>();
    /// <summary> 键是地图编号，值是地图数据 </summary>
    public static Dictionary<int, MapVO> allMapDic = new Dictionary<int, MapVO>();

    /// <summary> 存储地图数据 </summary>
    /// <param name="vo"></param>
    public static void writeMapVOFile(MapVO vo)
    {
        //把地图数据转换为json格式的字符串
        string jsonStr = JsonUtil.decode(vo);
        // FileMode.Create replaces any existing file, so saving map id 3 again overwrites 3.bytes.
        FileStream fs = new FileStream(Application.dataPath + "//Resources//MapData//" +
            vo.id.ToString() + ".bytes", FileMode.Create);
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonStr);
        fs.Write(bytes, 0, bytes.Length);
        fs.Flush();
        fs.Close();
        fs.Dispose();
    }

    public static void getAllMap()
    {
        // Clearing first means maps whose files were removed drop out of the cache.
        allMapDic.Clear();
        string dir = Application.dataPath + "//Resources//MapData//";
        if (Directory.Exists(dir))
        {
            System.IO.FileInfo[] files = new System.IO.DirectoryInfo(dir).GetFiles("*", System.IO.SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i].Name.EndsWith(".bytes"))
                {
                    System.IO.FileInfo fi = files[i];
                    try
                    {
                        FileStream lf = fi.OpenRead();
                        byte[] bytes = new byte[lf.Length];
                        lf.Read(bytes, 0, bytes.Length);
                        lf.Close();
                        MapVO mapVO = JsonUtil.encode(Encoding.UTF8.GetString(bytes), typeof(MapVO)) as MapVO;
                        // The key comes from the id inside the JSON, not the file name; a
                        // duplicate id keeps the last file read, and subfolders are searched too.
                        allMapDic[mapVO.id] = mapVO;
                    }
                    catch (IOException e)
                    {
                        Debug.Log(e.Message);
                    }
                }
            }
        }
    }
}
