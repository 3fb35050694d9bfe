/*
 * Static helpers switch scenes and turn binary map assets loaded from Resources into MapObj grids.
 * Both parsers read a width and height header, then a plane of 16-bit tile ids and, right after
 * it, a plane of 16-bit barrier ids, and classify each cell into titleArr, barrierArr and boxArr.
 * Only GetMapData consults the table filled by AddBockBox, so ids must be registered before it
 * runs to count. The id and name loaders wrap the parsers and return null when the asset is
 * missing.
 */
using BaseFramework;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

public class SceneMgr
{
    public static void LoadScene(string name)
    {
        SceneManager.LoadScene(name);
    }
    public static void RebootGameMain()
    {
        // Removes the GameManager's object and every FairyGUI root child before reloading
        // GameMain, so the new scene starts without the old manager or UI.
        GameObject.Destroy(AppFacade.Instance.GetManager<GameManager>("GameManager").gameObject);
        FairyGUI.GRoot.inst.RemoveChildren();
        SceneManager.LoadScene("GameMain");
    }

    public static Tile CreateTile()
    {
        return ScriptableObject.CreateInstance<Tile>();
    }
    /// <summary>
    /// Tile ids whose cells count as blocking boxes in GetMapData even when their barrier value is
    /// neither 2 nor above 9999; only key presence is checked.
    /// </summary>
    private static HashMap<int, bool> boxBackMap = new HashMap<int, bool>();
    public static void AddBockBox(int id)
    {
        boxBackMap[id] = true;
    }
    
    public static MapObj GetMapData(byte[] bytes)
    {
        MapObj map = new MapObj();
        var b = bytes;
        byte[] widthByte = new byte[4];
        // Header layout: bytes 0-3 hold width and bytes 4-7 hold height, so cell data begins at
        // offset 8.
        Array.Copy(b, 0, widthByte, 0, 4);
        int width = BitConverter.ToInt32(widthByte,0);

        byte[] heightByte = new byte[4];
        Array.Copy(b, 4, heightByte, 0, 4);
        int height = BitConverter.ToInt32(heightByte, 0);
        int startLen = 8;

        map.maxx = width;
        map.maxy = height;

        map.titleArr = new int[width][];
        map.barrierArr = new int[width][];
        map.boxArr = new int[width][];

        for (int i = 0; i < width; i++)
        {
            map.titleArr[i] = new int[height];
            map.barrierArr[i] = new int[height];
            map.boxArr[i] = new int[height];

            for (int j = 0; j < height; j++)
            {
                // Cells are stored row by row, two bytes each. For width 3, height 2 and cell i=1,
                // j=1: pos = (1*3+1)*2+8 = 16, and its barrier value sits one full plane later at
                // 16 + 3*2*2 = 28.
                int pos = (j *width + i) * 2 + startLen;
                byte[] titleIdByte = new byte[2];
                Array.Copy(b, pos, titleIdByte, 0, 2);

                int titleId = BitConverter.ToInt16(titleIdByte, 0);
                map.titleArr[i][j] = titleId;
                byte[] barrierIdByte = new byte[2];
                Array.Copy(b, pos + width * height*2, barrierIdByte, 0, 2);
                int barrierId = BitConverter.ToInt16(barrierIdByte, 0);
                // Values above 9999 name a specific obstacle and also block, a value of 2 blocks
                // without a stored obstacle, and anything else is free unless its tile id was
                // registered.
                if (barrierId > 9999)
                {
                    map.barrierArr[i][j] = barrierId;
                    map.boxArr[i][j] = 1;
                }
                else if (barrierId == 2)
                {
                    map.boxArr[i][j] = 1;
                    map.barrierArr[i][j] = 0;
                }
                else
                {
                    map.boxArr[i][j] = 0;
                    map.barrierArr[i][j] = 0;
                    if (boxBackMap.ContainsKey(titleId))
                    {
                        map.boxArr[i][j] = 1;
                    }
                }
                    
            }
        }
        return map;
    }
    
    

    public static MapObj GetMapData(int id)
    {
        TextAsset textAsset = Resources.Load<TextAsset>("Map/MapData/" + id);
        if (textAsset == null)
        {
            return null;
        }
        MapObj obj = GetMapData(textAsset.bytes);
        // The id is only known here, so it is set after parsing; the byte parser leaves it at 0.
        obj.id = id;
        return obj;
    }
    public static byte[] GetNewMapData(int id)
    {
        TextAsset textAsset = Resources.Load<TextAsset>("Map/MapNewData/" + id);
        if (textAsset == null)
        {
            return null;
        }
        // Returns the raw bytes unparsed.
        return textAsset.bytes;
    }

    public static MapObj GetBattleData(byte[] bytes)
    {
        MapObj map = new MapObj();
        var b = bytes;
        // Width is read from the first two bytes only, while height still comes from bytes 4-7.
        byte[] widthByte = new byte[2];
        Array.Copy(b, 0, widthByte, 0, 2);
        short width = BitConverter.ToInt16(widthByte, 0);
        byte[] heightByte = new byte[4];
        Array.Copy(b, 4, heightByte, 0, 4);
        int height = BitConverter.ToInt32(heightByte, 0);
        int startLen = 8;

        map.maxx = width;
        map.maxy = height;

        map.titleArr = new int[width][];
        map.barrierArr = new int[width][];
        map.boxArr = new int[width][];

        for (int i = 0; i < width; i++)
        {
            map.titleArr[i] = new int[height];
            map.barrierArr[i] = new int[height];
            map.boxArr[i] = new int[height];

            for (int j = 0; j < height; j++)
            {
                int pos = (j * width + i) * 2 + startLen;
                byte[] titleIdByte = new byte[2];
                Array.Copy(b, pos, titleIdByte, 0, 2);

                int titleId = BitConverter.ToInt16(titleIdByte, 0);
                map.titleArr[i][j] = titleId;
                byte[] barrierIdByte = new byte[2];
                Array.Copy(b, pos + width * height * 2, barrierIdByte, 0, 2);
                int barrierId = BitConverter.ToInt16(barrierIdByte, 0);
                if (barrierId > 9999)
                {
                    map.barrierArr[i][j] = barrierId;
                    map.boxArr[i][j] = 1;
                }
                else if (barrierId == 2)
                {
                    map.boxArr[i][j] = 1;
                    map.barrierArr[i][j] = 0;
                }
                else
                {
                    // Unlike GetMapData, registered box tiles are not consulted here.
                    map.boxArr[i][j] = 0;
                    map.barrierArr[i][j] = 0;
                }

            }
        }
        return map;
    }

    public static MapObj GetBattleMapData(string name)
    {
        TextAsset textAsset = Resources.Load<TextAsset>("Map/battleMap/" + name);
        if (textAsset == null)
        {
            return null;
        }
        // The returned map keeps id 0, since none is assigned.
        return GetBattleData(textAsset.bytes);
    }
}
public class MapObj {
    public int id;
    public int maxx;
    public int maxy;
    public int[][] titleArr;
    public int[][] boxArr;//0无阻挡 1方盒子 2圆盒子 
    public int[][] barrierArr;//具体某个障碍物
}
