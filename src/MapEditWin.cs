/*
 * Runs a FairyGUI window for editing isometric tile maps: creating or resizing a map, painting a
 * cell value on each grid box, placing tile images on stacked layers, and testing paths with
 * MyAStar. The current map is held both in cMapVO and MapEditMgr.cMapVO. Each element's on-screen
 * component is indexed in MapEditMgr.elementDic under ElementVO.getKey(), so any change to an
 * element's layer or cell must re-key that dictionary. Opening or creating a map runs DrawBoxs,
 * which loads the map's package, rebuilds the layer containers and grid boxes, then refreshes the
 * tile and layer lists. Clicks on boxes are routed by the info window's edit mode, and Save hands
 * cMapVO to MapEditMgr.writeMapVOFile.
 */
using UnityEngine;
using FairyGUI;
using DG.Tweening;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Saved form of one map. boxArr is indexed [column][row] with numX by numY cells, each holding the
/// boxType controller index painted on that box. numWidth and numHeight are the map image size in
/// pixels after rounding up to multiples of 64, and x and y hold the grid counts numX and numY.
/// </summary>
[System.Serializable]
public class MapVO
{
    public int id;
    public string name;
    public int[][] boxArr;
    public List<ElementVO> elementArr;
    public int numWidth;
    public int numHeight;
    public int roleX;
    public int roleY;
    public int type;
    public int x;
    public int y;
    /// <summary>
    /// elementArr starts empty so that a newly created map can take elements at once.
    /// </summary>
    public MapVO()
    {
        elementArr = new List<ElementVO>();
    }
}

/// <summary>
/// One tile image placed on grid cell (x, y) of layer layers, where layers equals the child index
/// of its container in elementWin.
/// </summary>
[System.Serializable]
public class ElementVO
{
    public int id;
    public string name;
    public int x;
    public int y;
    public int layers;

    /// <summary>
    /// Key for MapEditMgr.elementDic: layer 1, x 2, y 3 gives "1@2@3". It changes whenever layers,
    /// x or y change, so callers remove the old key before editing those fields.
    /// </summary>
    public string getKey()
    {
        return layers.ToString() + "@" + x.ToString() + "@" + y.ToString();
    }
    /// <summary>
    /// Isometric screen X of the cell, using the same formula DrawBoxs uses for box positions: x 2,
    /// y 3 gives 2 * 32 + 3 * 32 = 160.
    /// </summary>
    public float GetXX()
    {
        return (x * 64 / 2) + (y * 64 / 2);
    }
    /// <summary>
    /// Isometric screen Y relative to boxWin: x 2, y 3 gives 3 * 16 - 2 * 16 = 16. Cells with
    /// larger x sit higher, so the value can be negative.
    /// </summary>
    public float GetXY()
    {
        return (y * 32 / 2) - (x * 32 / 2);
    }
    public string getUrl(int mapId)
    {
        return "ui://Map_" + mapId.ToString() + "/" + name;
    }
}
public class MapEditWin : Window
{
    GComponent mapWin;
    GComponent mapList;
    GComponent mapLevel;
    GComponent tiledList;
    GComponent newMap;
    GComponent tipsWin;
    GComponent boxWin;
    GComponent elementWin;
    GLoader mapImage;
    GComponent infoWin;
    GComponent mapShow;
    GComponent mapBg;
    /// <summary>
    /// Map being edited. It is set together with MapEditMgr.cMapVO whenever a map is opened or
    /// created, so both refer to one object.
    /// </summary>
    MapVO cMapVO;
    GSlider mapSizeSb;
    /// <summary>
    /// Unscaled size of mapShow, set by DrawBoxs. It stays 0 until a map is drawn, which the zoom
    /// slider uses as its guard.
    /// </summary>
    float cW;
    float cH;
    /// <summary>
    /// Last scale applied by SetMapPos, used to work out how far the scroll position must shift for
    /// the next scale.
    /// </summary>
    float percScale;
    private List<MapVO> allMapList;
    /// <summary>
    /// Width and height in pixels of one isometric grid box; half of each is the step between
    /// neighbouring cells.
    /// </summary>
    private int boxW = 64;
    private int boxH = 32;
    /// <summary>
    /// Tile names of the group chosen in the tile combo box; item i of the tile list shows entry i.
    /// </summary>
    private List<string> cTitleList;
    /// <summary>
    /// Tile name the next placement uses; null means none is chosen and placement clicks are
    /// ignored.
    /// </summary>
    private string cSelectTitle;
    /// <summary>
    /// Grid size of the drawn map. DrawBoxs reads these fields, so they must be set before it runs.
    /// </summary>
    private int numX;
    private int numY;
    /// <summary>
    /// Builds the window, then hands the cell values 1 and 2 to MyAStar.instance.SetBlocks ahead of
    /// any path search in BoxClick.
    /// </summary>
    protected override void OnInit()
    {
        CreatePane();
        MyAStar.instance.SetBlocks(new int[] { 1, 2 });
    }
    /// <summary>
    /// Looks up the named children of the MapEdit package's MapMain component. boxWin, elementWin
    /// and mapImage sit inside mapShow, which sits inside mapWin, so scaling mapWin scales the
    /// grid, layers and image together.
    /// </summary>
    void CreatePane()
    {
        contentPane = UIPackage.CreateObject("MapEdit", "MapMain").asCom;

        mapList = contentPane.GetChild("mapList").asCom;
        mapLevel = contentPane.GetChild("mapLevel").asCom;
        tiledList = contentPane.GetChild("tiledList").asCom;
        newMap = contentPane.GetChild("newMap").asCom;
        tipsWin = contentPane.GetChild("tipsWin").asCom;
        infoWin = contentPane.GetChild("infoWin").asCom;
        mapWin = contentPane.GetChild("mapWin").asCom;

        mapBg = mapWin.GetChild("bg").asCom;
        mapShow = mapWin.GetChild("MapShow").asCom;
        boxWin = mapShow.GetChild("boxWin").asCom;
        elementWin = mapShow.GetChild("elementWin").asCom;
        mapImage = mapShow.GetChild("mapImage").asLoader;
        // Start state: the new-map dialog and tips are hidden, and the map list is filled from
        // MapEditMgr.allMapDic.
        ShowNewMap(false);
        ShowtipsWin(false);
        MenuFun();
        ShowMapList(true);
        mapShow.onClick.Add((EventContext e) =>
        {
            return;
        });
    }
    void MenuFun()
    {
        GButton newBt = contentPane.GetChild("newBt").asButton;
        GButton saveBt = contentPane.GetChild("saveBt").asButton;
        GButton cxBt = contentPane.GetChild("cxBt").asButton;
        GButton openBtn = contentPane.GetChild("openBtn").asButton;
        mapSizeSb = contentPane.GetChild("mapSizeSb").asSlider;

        mapSizeSb.value = 100;

        newBt.onClick.Add(() =>
        {
            ShowNewMap(true);
        });

        cxBt.onClick.Add(() =>
        {
            if (cMapVO == null)
            {
                return;
            }
            // Edit mode needs a loaded map because the dialog is filled from cMapVO.
            ShowNewMap(true, true);
        });

        saveBt.onClick.Add(() =>
        {
            SaveMap();
        });

        openBtn.onClick.Add(() =>
        {
            mapList.visible = true;
        });

        // The slider works in percent: a value of 50 becomes a scale of 0.5 on mapWin. Before any
        // map is drawn cW is 0 and the change is ignored.
        mapSizeSb.onChanged.Add(() =>
        {
            if (cW == 0)
            {
                return;
            }
            Debug.Log(mapSizeSb.value);
            SetMapScale(float.Parse(mapSizeSb.value.ToString()) * 0.01f);
        });

        // Arrow keys on mapShow move the selected layer; see onMapKeyDown.
        mapShow.onKeyDown.Add(onMapKeyDown);
    }
    /// <summary>
    /// Shifts each element of the selected, visible layer by one grid cell in the arrow's direction
    /// and moves its component to the new isometric position. Other keys, no selection or a hidden
    /// layer leave everything unchanged.
    /// </summary>
    void onMapKeyDown(EventContext e)
    {
        int xS = 0;
        int yS = 0;
        if (e.inputEvent.keyCode == KeyCode.UpArrow)
        {
            yS = -1;
        }
        else if (e.inputEvent.keyCode == KeyCode.DownArrow)
        {
            yS = 1;
        }
        else if (e.inputEvent.keyCode == KeyCode.LeftArrow)
        {
            xS = -1;
        }
        else if (e.inputEvent.keyCode == KeyCode.RightArrow)
        {
            xS = 1;
        }
        if (xS == 0 && yS == 0)
        {
            return;
        }
        int level = mapLevel.GetChild("list").asList.selectedIndex;
        if (level == -1)
        {
            return;
        }
        if (!elementWin.GetChildAt(level).asCom.visible)
        {
            return;
        }

        // New keys are buffered and written back only after the loop, because writing them at once
        // could clash. With elements at (2,5) and (3,5) on layer 0 moving right, the first would
        // be stored under "0@3@5" before the second, still keyed "0@3@5", is looked up, and that
        // lookup would find the wrong component.
        Dictionary<string, GComponent> tempDic = new Dictionary<string, GComponent>();
        for (int i = 0; i < MapEditMgr.cMapVO.elementArr.Count; i++)
        {
            ElementVO vo = cMapVO.elementArr[i];
            if (vo.layers == level)
            {
                if (MapEditMgr.elementDic.ContainsKey(vo.getKey()))
                {
                    GComponent gcom = MapEditMgr.elementDic[vo.getKey()];
                    MapEditMgr.elementDic.Remove(vo.getKey());
                    vo.x += xS;
                    vo.y += yS;
                    tempDic[vo.getKey()] = gcom;
                    // The position follows from the new cell through the same isometric formula as
                    // the boxes.
                    gcom.x = vo.GetXX();
                    gcom.y = vo.GetXY();
                }
            }
        }

        foreach (string key in tempDic.Keys)
        {
            MapEditMgr.elementDic[key] = tempDic[key];
        }
    }
    /// <summary>
    /// Scales the whole map window uniformly; 1 is the unscaled size.
    /// </summary>
    void SetMapScale(float mapScale)
    {
        mapWin.SetScale(mapScale, mapScale);
    }

    /// <summary>
    /// Shifts the scroll position by half the size change so the view stays centred. With cW 1000,
    /// percScale 1 and mapScale 0.5, X is 0.5 and posX moves back by 250; percScale is then updated
    /// for the next call.
    /// </summary>
    void SetMapPos(float mapScale)
    {
        float X = percScale - mapScale;

        float w = cW * X / 2;
        float h = cH * X / 2;

        mapWin.scrollPane.SetPosX(mapWin.scrollPane.posX - w, false);
        mapWin.scrollPane.SetPosY(mapWin.scrollPane.posY - h, false);
        percScale = mapScale;
    }

    /// <summary>
    /// Nothing is written while no map is loaded; otherwise MapEditMgr.writeMapVOFile receives
    /// cMapVO.
    /// </summary>
    void SaveMap()
    {
        if (cMapVO == null)
        {
            return;
        }
        MapEditMgr.writeMapVOFile(cMapVO);
    }
    /// <summary>
    /// Fills the map list from MapEditMgr.allMapDic. Passing false does nothing and does not hide
    /// the list.
    /// </summary>
    void ShowMapList(bool isShow)
    {
        if (!isShow)
        {
            return;
        }
        // Takes a snapshot of the dictionary values, so list index i and allMapList[i] name the
        // same map until the next call.
        allMapList = new List<MapVO>(MapEditMgr.allMapDic.Values);
        GList showList = mapList.GetChild("list").asList;
        showList.itemRenderer = MapLisItemRenderert;
        showList.numItems = MapEditMgr.allMapDic.Count;
        showList.onClickItem.Add(() =>
        {
        });
        // The open handler is cleared first so repeated calls leave a single handler.
        mapList.GetChild("openBtn").asButton.onClick.Clear();
        mapList.GetChild("openBtn").asButton.onClick.Add(() =>
        {
            if (showList.selectedIndex == -1)
            {
                return;
            }
            mapList.visible = false;

            // Both references are set before drawing, since MapEditMgr and this window read the
            // current map from different fields.
            MapEditMgr.cMapVO = cMapVO = allMapList[showList.selectedIndex];
            ShowMapAllInfo(cMapVO);
        });
    }

    /// <summary>
    /// Shows the layer list. Item i stands for child container i of elementWin and for the elements
    /// whose layers equals i; the up, down, add and delete handlers keep those three in step.
    /// </summary>
    void ShowMapLevel(bool isShow)
    {
        mapLevel.visible = isShow;
        if (!isShow)
        {
            return;
        }
        GList showList = mapLevel.GetChild("list").asList;
        showList.itemRenderer = MapLevelItemRenderert;
        showList.numItems = elementWin.numChildren;
        showList.onClickItem.Add(() =>
        {
        });
        mapLevel.GetChild("upBtn").asButton.onClick.Clear();
        // Moves the selected layer one step towards index 0 by swapping it with its neighbour. The
        // container moves first, then the elements on the two layers trade layer numbers.
        mapLevel.GetChild("upBtn").asButton.onClick.Add(() =>
        {
            if (showList.selectedIndex == -1 || ((elementWin.numChildren < 2 || showList.selectedIndex == 0)))
            {
                return;
            }
            GComponent item = elementWin.GetChildAt(showList.selectedIndex).asCom;
            int num = -1; ;
            elementWin.AddChildAt(item, showList.selectedIndex + num);

            // Re-keyed components are buffered and applied by SetElemntMap after the loop, because
            // an element on one layer can take the key of an element at the same cell on the other
            // layer that has not been read yet. With cell (2,3) used on layers 1 and 2, moving
            // layer 2 to 1 produces key "1@2@3" while the layer 1 element still holds it.
            Dictionary<string, GComponent> tempDic = new Dictionary<string, GComponent>();

            for (int i = cMapVO.elementArr.Count - 1; i >= 0; i--)
            {
                GComponent component = null;
                if (cMapVO.elementArr[i].layers == showList.selectedIndex)
                {
                    if (MapEditMgr.elementDic.ContainsKey(cMapVO.elementArr[i].getKey()))
                    {
                        component = MapEditMgr.elementDic[MapEditMgr.cMapVO.elementArr[i].getKey()];
                        MapEditMgr.elementDic.Remove(MapEditMgr.cMapVO.elementArr[i].getKey());
                    }
                    MapEditMgr.cMapVO.elementArr[i].layers += num;
                    tempDic[MapEditMgr.cMapVO.elementArr[i].getKey()] = component;
                }
                else if (MapEditMgr.cMapVO.elementArr[i].layers == showList.selectedIndex + num)
                {
                    if (MapEditMgr.elementDic.ContainsKey(MapEditMgr.cMapVO.elementArr[i].getKey()))
                    {
                        component = MapEditMgr.elementDic[MapEditMgr.cMapVO.elementArr[i].getKey()];
                        MapEditMgr.elementDic.Remove(MapEditMgr.cMapVO.elementArr[i].getKey());
                    }
                    MapEditMgr.cMapVO.elementArr[i].layers -= num;
                    tempDic[MapEditMgr.cMapVO.elementArr[i].getKey()] = component;
                }
            }
            SetElemntMap(tempDic);
            // The selection follows the moved layer.
            showList.numItems = elementWin.numChildren;
            showList.selectedIndex += num;
        });
        mapLevel.GetChild("downBtn").asButton.onClick.Clear();
        // Mirror of the up move: swaps the selected layer with the one at the next higher index,
        // and is refused for the last layer.
        mapLevel.GetChild("downBtn").asButton.onClick.Add(() =>
        {
            if (showList.selectedIndex == -1 || ((elementWin.numChildren < 2 || showList.selectedIndex >= elementWin.numChildren - 1)))
            {
                return;
            }
            GComponent item = elementWin.GetChildAt(showList.selectedIndex).asCom;
            int num = 1;
            elementWin.AddChildAt(item, showList.selectedIndex + num);


            Dictionary<string, GComponent> tempDic = new Dictionary<string, GComponent>();

            for (int i = cMapVO.elementArr.Count - 1; i >= 0; i--)
            {
                GComponent component = null;
                if (MapEditMgr.cMapVO.elementArr[i].layers == showList.selectedIndex)
                {
                    if (MapEditMgr.elementDic.ContainsKey(MapEditMgr.cMapVO.elementArr[i].getKey()))
                    {
                        component = MapEditMgr.elementDic[MapEditMgr.cMapVO.elementArr[i].getKey()];
                        MapEditMgr.elementDic.Remove(MapEditMgr.cMapVO.elementArr[i].getKey());
                    }
                    MapEditMgr.cMapVO.elementArr[i].layers += num;
                    tempDic[cMapVO.elementArr[i].getKey()] = component;
                }
                else if (MapEditMgr.cMapVO.elementArr[i].layers == showList.selectedIndex + num)
                {
                    if (MapEditMgr.elementDic.ContainsKey(MapEditMgr.cMapVO.elementArr[i].getKey()))
                    {
                        component = MapEditMgr.elementDic[MapEditMgr.cMapVO.elementArr[i].getKey()];
                        MapEditMgr.elementDic.Remove(MapEditMgr.cMapVO.elementArr[i].getKey());
                    }
                    cMapVO.elementArr[i].layers -= num;
                    tempDic[cMapVO.elementArr[i].getKey()] = component;
                }
            }
            SetElemntMap(tempDic);
            showList.numItems = elementWin.numChildren;
            showList.selectedIndex += num;
        });
        mapLevel.GetChild("addBtn").asButton.onClick.Clear();
        // Appends an empty layer container at the highest index. No element changes, since no
        // element uses the new index yet.
        mapLevel.GetChild("addBtn").asButton.onClick.Add(() =>
        {
            GComponent boxMain = UIPackage.CreateObject("MapEdit", "BoxWin").asCom;
            boxMain.SetSize(elementWin.width, elementWin.height);
            boxMain.x = 0;
            boxMain.y = 0;
            elementWin.AddChild(boxMain);

            showList.numItems = elementWin.numChildren;
        });
        mapLevel.GetChild("delBtn").asButton.onClick.Clear();
        // Deleting is refused while only one layer remains, so elementWin never ends up empty.
        mapLevel.GetChild("delBtn").asButton.onClick.Add(() =>
        {
            if (showList.selectedIndex == -1 || elementWin.numChildren == 1)
            {
                return;
            }


            // Disposing the container also discards its element components; the loop below removes
            // their data and stale keys.
            elementWin.RemoveChildAt(showList.selectedIndex).asCom.Dispose();


            // The loop runs in reverse so that RemoveAt does not shift indices that have not been
            // visited yet. Elements of the layers above move down one layer, so that their numbers
            // still match the child indices; their new keys are buffered as in the up and down moves.
            Dictionary<string, GComponent> tempDic = new Dictionary<string, GComponent>();
            for (int i = MapEditMgr.cMapVO.elementArr.Count - 1; i >= 0; i--)
            {
                if (MapEditMgr.cMapVO.elementArr[i].layers == showList.selectedIndex)
                {
                    if (MapEditMgr.elementDic.ContainsKey(MapEditMgr.cMapVO.elementArr[i].getKey()))
                    {
                        MapEditMgr.elementDic.Remove(MapEditMgr.cMapVO.elementArr[i].getKey());
                    }
                    MapEditMgr.cMapVO.elementArr.RemoveAt(i);
                }
                else if (MapEditMgr.cMapVO.elementArr[i].layers > showList.selectedIndex)
                {
                    GComponent component = null;
                    if (MapEditMgr.elementDic.TryGetValue(MapEditMgr.cMapVO.elementArr[i].getKey(), out component))
                    {
                        MapEditMgr.elementDic.Remove(MapEditMgr.cMapVO.elementArr[i].getKey());
                    }
                    MapEditMgr.cMapVO.elementArr[i].layers--;
                    if (component != null)
                    {
                        tempDic[MapEditMgr.cMapVO.elementArr[i].getKey()] = component;
                    }
                }
            }
            SetElemntMap(tempDic);



            showList.numItems = elementWin.numChildren;
        });
    }

    /// <summary>
    /// Copies buffered key-to-component entries into MapEditMgr.elementDic, overwriting any entry
    /// with the same key.
    /// </summary>
    void SetElemntMap(Dictionary<string, GComponent> tempDic)
    {
        foreach (string key in tempDic.Keys)
        {
            MapEditMgr.elementDic[key] = tempDic[key];
        }
    }

    /// <summary>
    /// Labels layer i as i + 1 and sets the showType controller to 0 for a visible container and to
    /// 1 for a hidden one.
    /// </summary>
    void MapLevelItemRenderert(int index, GObject obj)
    {
        obj.text = (index + 1).ToString();
        if (elementWin.GetChildAt(index).visible)
        {
            obj.asCom.GetController("showType").SetSelectedIndex(0);
        }
        else
        {
            obj.asCom.GetController("showType").SetSelectedIndex(1);
        }
        GButton but = obj.asCom.GetChild("showButton").asButton;
        but.onClick.Clear();
        // Toggles the layer's visibility. Hidden layers accept no placing, deleting or arrow-key
        // moves.
        but.onClick.Add(() =>
        {
            if (elementWin.GetChildAt(index).visible)
            {
                elementWin.GetChildAt(index).visible = false;
            }
            else
            {
                elementWin.GetChildAt(index).visible = true;
            }
        });
    }

    /// <summary>
    /// Shows the map id of allMapList entry index.
    /// </summary>
    void MapLisItemRenderert(int index, GObject obj)
    {
        MapVO vo = allMapList[index];
        obj.asButton.title = vo.id.ToString();
    }
    /// <summary>
    /// Builds the tile palette from the AllTiled component of the current map's package. Each child
    /// that belongs to a group is listed under that group's name, so children a1 and a2 in group A
    /// give an entry A with names a1 and a2; ungrouped children are skipped.
    /// </summary>
    void ShowTiledList(bool isShow)
    {
        tiledList.visible = isShow;
        if (!isShow)
        {
            return;
        }
        Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();
        GComponent com = UIPackage.CreateObject(GetPackName(), "AllTiled").asCom;
        for (int i = 0; i < com.numChildren; i++)
        {
            GObject gc = com.GetChildAt(i);
            if (gc.group != null)
            {
                List<string> titleList;
                if (!dic.ContainsKey(gc.group.name))
                {
                    titleList = new List<string>();
                    dic[gc.group.name] = titleList;
                }
                else
                {
                    titleList = dic[gc.group.name];
                }
                titleList.Add(gc.name);
                Debug.Log(gc.group.name + "====" + gc.name);
            }
        }
        // Only the names are needed, so the temporary component is disposed straight away.
        com.Dispose();
        GList showList = tiledList.GetChild("list").asList;
        GComboBox comboBox = tiledList.GetChild("comboBox").asComboBox;
        comboBox.visibleItemCount = dic.Keys.Count;
        comboBox.items = new string[dic.Keys.Count];
        comboBox.onChanged.Clear();
        // Choosing a group swaps the names shown in the tile list.
        comboBox.onChanged.Add(() =>
        {
            cTitleList = dic[comboBox.items[comboBox.selectedIndex]];
            showList.numItems = cTitleList.ToArray().Length;
        });

        int num = 0;
        foreach (KeyValuePair<string, List<string>> t in dic)
        {
            // The first group becomes the default, as the combo box shows, so that no names from an
            // earlier map are kept.
            if (num == 0)
            {
                cTitleList = t.Value;
            }
            comboBox.items[num] = t.Key;
            num++;
        }
        comboBox.selectedIndex = 0;
        // A tile chosen on another map's palette is dropped when this package has none of that name.
        if (!dic.Values.Any(l => l.Contains(cSelectTitle)))
        {
            cSelectTitle = null;
            showList.selectedIndex = -1;
        }
        showList.onClickItem.Clear();
        // A tile click makes that name the one placed by the next click in placing mode.
        showList.onClickItem.Add(() =>
        {
            Debug.Log(showList.selectedIndex);
            cSelectTitle = cTitleList[showList.selectedIndex];
        });
        showList.itemRenderer = TiledLisItemRenderert;
        showList.numItems = cTitleList.ToArray().Length;
    }
    /// <summary>
    /// Draws tile index from cTitleList, with its icon taken from the current map's package.
    /// </summary>
    void TiledLisItemRenderert(int index, GObject obj)
    {
        if (cTitleList == null)
        {
            return;
        }
        obj.asButton.text = cTitleList[index];
        obj.asButton.icon = "ui://" + GetPackName() + "/" + cTitleList[index];
    }
    /// <summary>
    /// Shows the current map's id, width and height, and wires showButton to show mapImage when the
    /// showType controller is at 0 and hide it otherwise.
    /// </summary>
    void ShowInfoWin(bool isShow)
    {
        infoWin.visible = isShow;
        if (!isShow)
        {
            return;
        }
        if (cMapVO == null)
        {
            return;
        }
        infoWin.GetChild("idTxt").asTextField.text = cMapVO.id.ToString();
        infoWin.GetChild("wTxt").asTextField.text = cMapVO.numWidth.ToString();
        infoWin.GetChild("hTxt").asTextField.text = cMapVO.numHeight.ToString();


        infoWin.GetChild("showButton").asCom.onClick.Clear();
        infoWin.GetChild("showButton").asCom.onClick.Add(() =>
        {
            if (infoWin.GetController("showType").selectedIndex == 0)
            {
                mapImage.visible = true;
            }
            else
            {
                mapImage.visible = false;
            }
        });
    }
    /// <summary>
    /// Opens the map dialog. With isCs true it edits the loaded map, so the id is locked and the
    /// sizes are filled in; otherwise the id is editable and the fields keep their previous text.
    /// </summary>
    void ShowNewMap(bool isShow, bool isCs = false)
    {
        newMap.visible = isShow;
        if (!isShow)
        {
            return;
        }
        if (isCs)
        {
            if (cMapVO == null)
            {
                return;
            }
            newMap.GetChild("title").asLabel.title = "修改地图";
            newMap.GetChild("idTxt").asTextInput.text = cMapVO.id.ToString();
            newMap.GetChild("idTxt").asTextInput.editable = false;
            newMap.GetChild("hSize").asTextInput.text = cMapVO.numHeight.ToString();
            newMap.GetChild("wSize").asTextInput.text = cMapVO.numWidth.ToString();
        }
        else
        {
            newMap.GetChild("idTxt").asTextInput.editable = true;
            newMap.GetChild("title").asLabel.title = "新建地图";
        }

        newMap.GetChild("cancelBtn").asButton.onClick.Clear();
        newMap.GetChild("cancelBtn").asButton.onClick.Add(() =>
        {
            ShowNewMap(false);
        });
        newMap.GetChild("createBtn").asButton.onClick.Clear();
        newMap.GetChild("createBtn").asButton.onClick.Add(() =>
        {
            // int.Parse throws on empty or non-numeric text, so the handler stops there. Zero or
            // negative values are ignored without a message.
            int mapId = int.Parse(newMap.GetChild("idTxt").asTextInput.text);
            int hSize = int.Parse(newMap.GetChild("hSize").asTextInput.text);
            int wSize = int.Parse(newMap.GetChild("wSize").asTextInput.text);
            if (mapId <= 0 || hSize <= 0 || wSize <= 0)
            {
                return;
            }
            // Only a new map must have a free id; in edit mode the id field is locked to the
            // current one.
            if (!isCs)
            {//新建地图
                if (MapEditMgr.allMapDic.ContainsKey(mapId))
                {
                    ShowtipsWin(true, "地图id已存在", 0);
                    return;
                }
            }

            ShowNewMap(false);
            CteateNewMap(mapId, wSize, hSize, isCs);
        });
    }
    /// <summary>
    /// Creates a map or, with isCs, resizes the current one. Sizes round up to multiples of 64, and
    /// the square grid side is three times the larger size divided by 64: wSize 1000 and hSize 600
    /// become 1024 and 640, so numX = numY = 1024 * 3 / 64 = 48.
    /// </summary>
    void CteateNewMap(int mapId, int wSize, int hSize, bool isCs = false)
    {

        if (wSize % boxW != 0)
        {
            wSize = (wSize / boxW + 1) * boxW;
        }
        if (hSize % boxW != 0)
        {
            hSize = (hSize / boxW + 1) * boxW;
        }


        if (hSize > wSize)
        {
            numX = hSize * 3 / boxW;
        }
        else
        {
            numX = wSize * 3 / boxW;
        }
        numY = numX;

        int[][] boxArr = new int[numX][];
        int[][] oldArr = null;

        MapVO vo;
        // Resizing keeps the same MapVO, so its elements and id stay.
        if (isCs)
        {
            vo = cMapVO;
            oldArr = cMapVO.boxArr;
        }
        else
        {
            vo = new MapVO();
            vo.id = mapId;
        }
        // Cells that exist in the old grid keep their values; new cells start at 0, and cells
        // outside the new grid are dropped.
        for (int i = 0; i < numX; i++)
        {
            boxArr[i] = new int[numY];
            for (int j = 0; j < numY; j++)
            {
                if (oldArr != null)
                {
                    if (oldArr.Length > i)
                    {
                        int[] arr = oldArr[i];
                        if (arr.Length > j)
                        {
                            boxArr[i][j] = arr[j];
                        }
                        else
                        {
                            boxArr[i][j] = 0;
                        }

                    }
                    else
                    {
                        boxArr[i][j] = 0;
                    }
                }
                else
                {
                    boxArr[i][j] = 0;
                }
            }
        }
        vo.numWidth = wSize;
        vo.numHeight = hSize;
        vo.x = numX;
        vo.y = numY;
        vo.boxArr = boxArr;
        MapEditMgr.cMapVO = cMapVO = vo;

        DrawBoxs(vo, isCs);

        ShowInfoWin(true);

        // The map is registered under its id, replacing the existing entry in edit mode, and the
        // map list is rebuilt to include it.
        MapEditMgr.allMapDic[vo.id] = vo;

        ShowMapList(true);
    }

    /// <summary>
    /// Restores the grid size saved in vo.x and vo.y before DrawBoxs reads numX and numY.
    /// </summary>
    void ShowMapAllInfo(MapVO vo)
    {

        numX = vo.x;
        numY = vo.y;
        DrawBoxs(vo);


        ShowInfoWin(true);
    }

    /// <summary>
    /// Disposes from the last child down, so the indices still to visit stay valid as each child
    /// leaves its parent.
    /// </summary>
    void DisposeChildren(GComponent com)
    {
        for (int i = com.numChildren - 1; i >= 0; i--)
        {
            com.GetChildAt(i).Dispose();
        }
    }
    /// <summary>
    /// Needs cMapVO to be set; map 5 gives "Map_5".
    /// </summary>
    string GetPackName()
    {
        return "Map_" + cMapVO.id.ToString();
    }
    /// <summary>
    /// Rebuilds the whole view for vo. It loads the map's package, refreshes the tile palette and
    /// clears all element components and boxes. It then sizes the areas, rebuilds the layers and
    /// creates the boxes that lie over the map image.
    /// </summary>
    void DrawBoxs(MapVO vo, bool isCs = false)
    {
        string packName = GetPackName();
        UIPackage.AddPackage("Fairy/" + packName);
        ShowTiledList(true);
        // elementDic is cleared together with the components it points to, then refilled from
        // vo.elementArr below.
        MapEditMgr.elementDic.Clear();
        DisposeChildren(elementWin);
        DisposeChildren(boxWin);

        // For a 48 by 48 grid, boxWin is 3072 by 2304 pixels. The lowest box Y is -(numX - 1) *
        // 16, so shifting boxWin down by numX * 16 = 768 keeps every row at 16 or more.
        boxWin.SetSize(numX * boxW / 2 + numY * boxH, numY * boxH / 2 + numX * boxW / 2);
        boxWin.y = numX * boxH / 2;
        elementWin.SetSize(boxWin.width, boxWin.height);
        elementWin.y = boxWin.y;


        // levelH is the grid side back in pixels, 48 * 64 / 3 = 1024 in the example. The image is
        // centred in a levelH square offset by levelH, so a 1024 by 640 image gets x 1024 and y
        // 256 + 192 + 16 = 464.
        int levelH = numX * boxW / 3;
        mapImage.x = levelH + (levelH - vo.numWidth) / 2;
        mapImage.y = (levelH / 4) + (levelH - vo.numHeight) / 2 + boxH / 2;

        mapImage.url = "ui://MapImage/Map_" + vo.id.ToString();

        mapBg.SetSize(vo.numWidth, vo.numHeight);

        mapShow.SetSize(vo.numWidth, vo.numHeight);

        cW = mapShow.width;
        cH = mapShow.height;

        // mapShow is cut to the image size and moved back by the image offset, so the image area
        // lines up with the window origin, shifted 64 pixels right.
        mapShow.x = -mapImage.x + 64;
        mapShow.y = -mapImage.y;



        // Layer containers are created here for layers that have elements. They are then added by
        // index from 0, with empty containers for the layers in between that have none.
        Dictionary<int, GComponent> levelDic = new Dictionary<int, GComponent>();
        for (int i = 0; i < vo.elementArr.Count; i++)
        {
            ElementVO ele = vo.elementArr[i];
            GComponent levelCm = null;
            if (levelDic.ContainsKey(ele.layers))
            {
                levelCm = levelDic[ele.layers];
            }
            else
            {
                levelCm = UIPackage.CreateObject("MapEdit", "BoxWin").asCom;
                levelCm.SetSize(elementWin.width, elementWin.height);
                levelCm.x = 0;
                levelCm.y = 0;
                levelDic[ele.layers] = levelCm;
            }


            GComponent element = UIPackage.CreateObject("MapEdit", "Element").asCom;
            levelCm.AddChild(element);
            element.icon = ele.getUrl(vo.id);
            element.SetXY(ele.GetXX(), ele.GetXY());

            MapEditMgr.elementDic[ele.getKey()] = element;
        }
        for (int i = 0; i < levelDic.Count; i++)
        {
            // A layer left without elements gets an empty container. It counts towards
            // levelDic.Count, so the loop goes on up to the highest layer.
            if (!levelDic.ContainsKey(i))
            {
                levelDic[i] = UIPackage.CreateObject("MapEdit", "BoxWin").asCom;
                levelDic[i].SetSize(elementWin.width, elementWin.height);
            }
            elementWin.AddChild(levelDic[i]);
        }
        // A map without elements still gets layer 0, so the layer list and placing always have a
        // container.
        if (elementWin.numChildren == 0)
        {
            GComponent boxMain = UIPackage.CreateObject("MapEdit", "BoxWin").asCom;
            boxMain.SetSize(elementWin.width, elementWin.height);
            boxMain.x = 0;
            boxMain.y = 0;
            elementWin.AddChildAt(boxMain, 0);
        }



        // Only boxes over the image are created. pX must lie between mapImage.x - 32 and the
        // image's right edge less 32, and pY + boxWin.y between mapImage.y - 16 and the bottom
        // edge. In the 1024 by 640 example, i = j = 20 gives pX 1280 and shifted Y 768, so that
        // box is shown; i = j = 0 gives pX 0, so it is not.
        for (int i = 0; i < numX; i++)
        {
            for (int j = 0; j < numY; j++)
            {
                int pX = i * boxW / 2 + j * boxW / 2;
                int pY = j * boxH / 2 - i * boxH / 2;
                bool isShow = false;
                if (pX >= mapImage.x - boxH && (pX <= (mapImage.x + vo.numWidth) - boxH))
                {
                    if (pY + boxWin.y >= mapImage.y - boxH / 2 && pY + boxWin.y <= (mapImage.y + vo.numHeight))
                    {
                        isShow = true;
                    }
                }
                if (isShow)
                {
                    GComponent item = UIPackage.CreateObject("MapEdit", "Box64").asCom;
                    boxWin.AddChild(item);
                    item.x = pX;
                    item.y = pY;

                    // The name carries the cell as "i@j" for BoxClick, and the boxType controller
                    // shows the stored cell value.
                    item.name = i.ToString() + "@" + j.ToString();
                    item.onClick.Add(BoxClick);

                    int[] nowArr = vo.boxArr[i];

                    item.GetController("boxType").selectedIndex = nowArr[j];

                }
            }
        }

        // Runs last so the layer list counts the containers just built.
        ShowMapLevel(true);
    }


    #region 标记

    /// <summary>
    /// PathBox markers from the last path search; each box click disposes them.
    /// </summary>
    List<GComponent> pathBoxList = new List<GComponent>();
    /// <summary>
    /// Vector3.zero means no point has been chosen yet. Chosen points get z -1, so picking cell (0,
    /// 0) still differs from zero.
    /// </summary>
    private Vector3 startPos = Vector3.zero;
    private Vector3 endPos = Vector3.zero;
    /// <summary>
    /// Handles a box click according to the info window's editType: 0 paints the chosen boxType
    /// value into the cell, 1 places the selected tile on the current layer, 2 deletes the element
    /// in that cell on the current layer, and 3 picks path ends. The first path click sets the
    /// start and passes boxArr to MyAStar. The second searches, resets both ends whether or not a
    /// path is found, and draws a marker on each returned cell.
    /// </summary>
    void BoxClick(EventContext e)
    {
        if (pathBoxList.Count > 0)
        {
            for (int i = 0; i < pathBoxList.Count; i++)
            {
                pathBoxList[i].Dispose();
            }
        }
        pathBoxList.Clear();

        GComponent item = e.sender as GComponent;
        string[] temp = item.name.Split('@');
        int editType = infoWin.GetController("editType").selectedIndex;
        if (editType == 0)
        {
            int type = infoWin.GetController("boxType").selectedIndex;
            SetBoxData(int.Parse(temp[0]), int.Parse(temp[1]), type);
            item.GetController("boxType").selectedIndex = type;
        }
        else if (editType == 1)
        {
            if (cSelectTitle == null)
            {
                return;
            }
            SetElementData(int.Parse(temp[0]), int.Parse(temp[1]), cSelectTitle, item);
        }
        else if (editType == 2)
        {
            SetElementData(int.Parse(temp[0]), int.Parse(temp[1]), cSelectTitle, null);
        }
        else if (editType == 3)
        {
            if (startPos == Vector3.zero)
            {
                startPos = new Vector3(float.Parse(temp[0]), float.Parse(temp[1]), -1);
                MyAStar.instance.SetData(cMapVO.boxArr);
            }
            else if (endPos == Vector3.zero)
            {
                endPos = new Vector3(float.Parse(temp[0]), float.Parse(temp[1]), -1);
                List<Vector3> cValues = MyAStar.instance.FindPath(startPos, endPos);
                if (cValues == null)
                {
                    startPos = Vector3.zero;
                    endPos = Vector3.zero;
                    return;
                }
                else
                {
                    startPos = Vector3.zero;
                    endPos = Vector3.zero;
                }
                for (int i = 0; i < cValues.Count; i++)
                {
                    Vector3 vv = cValues[i];
                    GComponent item2 = UIPackage.CreateObject("MapEdit", "PathBox").asCom;
                    boxWin.AddChild(item2);
                    // Markers use the box position formula. int.Parse of the text form works only
                    // for whole-number coordinates, since text such as "2.5" is rejected.
                    int pX = int.Parse(vv.x.ToString()) * boxW / 2 + int.Parse(vv.y.ToString()) * boxW / 2;
                    int pY = int.Parse(vv.y.ToString()) * boxH / 2 - int.Parse(vv.x.ToString()) * boxH / 2;
                    item2.x = pX;
                    item2.y = pY;
                    pathBoxList.Add(item2);
                }
            }
        }
    }

    /// <summary>
    /// Places, retiles or deletes the element at cell (boxX, boxY) of the selected layer; a null
    /// box64 means delete. Nothing happens when no layer is selected or the selected layer is
    /// hidden.
    /// </summary>
    void SetElementData(int boxX, int boxY, string res, GComponent box64)
    {
        List<ElementVO> eleArr = cMapVO.elementArr;
        ElementVO vo = null;
        GComponent showElmentCom = null;
        int level = mapLevel.GetChild("list").asList.selectedIndex;
        if (level == -1 || elementWin.GetChildAt(level).visible == false)
        {
            return;
        }
        // If more than one element matches, the last one in the list is used.
        foreach (ElementVO temp in eleArr)
        {

            if (temp.x == boxX && temp.y == boxY && temp.layers == level)
            {
                vo = temp;
            }
        }
        if (box64 == null)
        {//删除
            if (vo == null)
            {
                return;
            }
            if (MapEditMgr.elementDic.ContainsKey(vo.getKey()))
            {
                MapEditMgr.elementDic[vo.getKey()].Dispose();
                MapEditMgr.elementDic.Remove(vo.getKey());
            }
            eleArr.Remove(vo);
            return;
        }

        // An empty cell gets a new element. Its component goes into the layer's container at the
        // clicked box's position, which equals GetXX and GetXY for that cell.
        if (vo == null)
        {
            vo = new ElementVO();
            vo.layers = level;
            vo.x = boxX;
            vo.y = boxY;
            MapEditMgr.cMapVO.elementArr.Add(vo);
        }
        string key = vo.getKey();
        if (MapEditMgr.elementDic.ContainsKey(key))
        {
            showElmentCom = MapEditMgr.elementDic[key];
        }
        else
        {
            showElmentCom = UIPackage.CreateObject("MapEdit", "Element").asCom;
            elementWin.GetChildAt(level).asCom.AddChild(showElmentCom);
            MapEditMgr.elementDic[key] = showElmentCom;
            showElmentCom.x = box64.x;
            showElmentCom.y = box64.y;
        }

        // Setting the name and icon last serves both cases, so clicking a filled cell with another
        // tile just swaps its image.
        vo.name = res;

        showElmentCom.icon = vo.getUrl(cMapVO.id);
    }

    /// <summary>
    /// Writes the value into column boxX, row boxY. The indices come from a box name, so they lie
    /// inside the grid.
    /// </summary>
    void SetBoxData(int boxX, int boxY, int v)
    {
        int[] arr = cMapVO.boxArr[boxX];
        arr[boxY] = v;
        cMapVO.boxArr[boxX] = arr;
    }
    #endregion

    /// <summary>
    /// Shows a message in the tips window, choosing page "type" plus type on controller c1, so type
    /// 0 gives "type0". Each of its buttons closes the window.
    /// </summary>
    void ShowtipsWin(bool isShow, string text = "", int type = 0)
    {
        tipsWin.visible = isShow;
        if (!isShow)
        {
            return;
        }
        tipsWin.GetController("c1").SetSelectedPage("type" + type.ToString());
        tipsWin.GetChild("info").text = text;
        tipsWin.GetChild("CancelButton").asButton.onClick.Add(() =>
        {
            ShowtipsWin(false);
        });
        tipsWin.GetChild("ConfirmButton").asButton.onClick.Add(() =>
        {
            ShowtipsWin(false);
        });
        tipsWin.GetChild("OkButton").asButton.onClick.Add(() =>
        {
            ShowtipsWin(false);
        });
    }

}
