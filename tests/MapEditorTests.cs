/*
 * Drives the map editor through its FairyGUI controls as a user would: clicking buttons, typing
 * into fields and switching controller pages. It then checks both the UI tree and MapEditMgr's
 * static state. Tests run on a copy of the assets, create maps with NewMap and find controls with
 * At. Box-window cells are named 'x@y' and elementDic keys are 'layer@x@y', as the checks against
 * boxArr and elementDic show. Dispose removes the editor's packages after each test.
 */
using System.IO;
using System.Linq;
using FairyGUI;
using UnityEngine;
using Xunit;

public class MapEditorTests : System.IDisposable
{
    /// <summary>The editor's packages go, as when the editor program ends; Fairy/Public shares its name with the game's UI/Public.</summary>
    public void Dispose()
    {
        // RemovePackage can throw for a package that was never added, so each removal is tried on
        // its own and its error dropped.
        foreach (string p in new[] { "Public", "MapTiled", "MapImage", "MapEdit", "Map_1", "Map_2" })
            try { UIPackage.RemovePackage("Fairy/" + p); } catch (System.Exception) { }
    }

    /// <summary>The mapedit scene, as host/ builds it; returns the editor window's pane.</summary>
    static GComponent OpenEditor()
    {
        var go = new GameObject("MapEdit");
        go.AddComponent<MapEditMain>();
        go.AddComponent<MyAStar>();
        // One frame lets the components' Start run; the editor window is then taken as the topmost
        // child of GRoot.
        TestEnv.Frames(1);
        return ((Window)GRoot.inst.GetChildAt(GRoot.inst.numChildren - 1)).contentPane;
    }

    static GObject At(GComponent c, string path)
    {
        GObject o = c;
        // A segment such as '#2' picks the child at index 2 and any other segment is a child name,
        // so 'mapList/list/#0' is the first list item.
        foreach (string n in path.Split('/')) o = n.StartsWith("#") ? o.asCom.GetChildAt(int.Parse(n.Substring(1))) : o.asCom.GetChild(n);
        return o;
    }

    static void Click(GComponent c, string path) { At(c, path).onClick.Call(); }

    static void NewMap(GComponent main, string id, string w, string h)
    {
        Click(main, "newBt");
        At(main, "newMap/idTxt").text = id;
        At(main, "newMap/wSize").text = w;
        At(main, "newMap/hSize").text = h;
        Click(main, "newMap/createBtn");
    }

    static void Page(GComponent main, string controller, int index) { At(main, "infoWin").asCom.GetController(controller).selectedIndex = index; }

    [Fact]
    public void NewMapsAreCheckedDrawnSavedAndReopened()
    {
        string data = TestEnv.CopyAssets();
        TestEnv.Reset(data);
        // JsonUtil.decode turns the MapVO into JSON text here, and encode parses it back further
        // down.
        File.WriteAllText(Path.Combine(data, "Resources/MapData/5.bytes"), JsonUtil.decode(new MapVO { id = 5 }));
        GComponent main = OpenEditor();
        Assert.Equal("5", At(main, "mapList/list/#0").text);

        // Id 0 and width -1 are both refused, so only map 5 is in allMapDic; the taken id 5 opens
        // the tips window instead.
        NewMap(main, "0", "100", "100");
        NewMap(main, "2", "-1", "100");
        Assert.Equal(1, MapEditMgr.allMapDic.Count);
        NewMap(main, "5", "100", "100");
        Assert.True(At(main, "tipsWin").visible);
        Assert.Equal("地图id已存在", At(main, "tipsWin/info").text);

        NewMap(main, "1", "100", "100");
        Assert.False(At(main, "newMap").visible);
        // A 100x100 request is shown as 128x128.
        Assert.Equal(new[] { "1", "128", "128" }, new[] { "idTxt", "wTxt", "hTxt" }.Select(n => At(main, "infoWin/" + n).text));
        Assert.Equal(6, MapEditMgr.cMapVO.boxArr.Length);
        GComponent boxWin = At(main, "mapWin/MapShow/boxWin").asCom;
        Assert.InRange(boxWin.numChildren, 1, 35);
        // For map 1 the tile list and its group combo box are filled from the Map_1 package.
        Assert.Equal(new[] { "grass1", "grass2" }, new[] { "#0", "#1" }.Select(i => At(main, "tiledList/list/" + i).text));
        Assert.Equal(new[] { "grass", "stone" }, At(main, "tiledList/comboBox").asComboBox.items.Take(2));
        Assert.Equal(2, At(main, "mapList/list").asList.numItems);

        GSlider zoom = At(main, "mapSizeSb").asSlider;
        // Setting value does not raise onChanged on its own, so the test calls it; a value of 50
        // gives a scale of 0.5.
        zoom.value = 50;
        zoom.onChanged.Call();
        Assert.Equal(0.5f, At(main, "mapWin").scaleX);
        Page(main, "showType", 1);
        Click(main, "infoWin/showButton");
        Assert.False(At(main, "mapWin/MapShow/mapImage").visible);

        // On boxType page 1, a click on cell 2@1 sets boxArr[2][1] to 1. saveBt writes that to
        // Resources/MapData/1.bytes, and the cell view shows it on its own boxType controller.
        Page(main, "boxType", 1);
        Click(main, "mapWin/MapShow/boxWin/2@1");
        Click(main, "saveBt");
        var saved = (MapVO)JsonUtil.encode(File.ReadAllText(Path.Combine(data, "Resources/MapData/1.bytes")), typeof(MapVO));
        Assert.Equal(1, saved.boxArr[2][1]);
        Assert.Equal(1, boxWin.GetChild("2@1").asCom.GetController("boxType").selectedIndex);

        // A second editor instance reads the saved files again; selecting item '1' before openBtn
        // loads the saved block into cMapVO.
        main = OpenEditor();
        GList list = At(main, "mapList/list").asList;
        int index = Enumerable.Range(0, list.numItems).First(i => list.GetChildAt(i).text == "1");
        list.GetChildAt(index).onClick.Call();
        Click(main, "mapList/openBtn");
        Assert.Equal("1", At(main, "infoWin/idTxt").text);
        Assert.Equal(1, MapEditMgr.cMapVO.boxArr[2][1]);

        // A minimal Map_2 package description with one group 'sand' holding image sand1; the tile
        // list for map 2 is taken from it.
        File.WriteAllText(Path.Combine(data, "Resources/Fairy/Map_2_fui.xml"), "<package name='Map_2'><component name='AllTiled'><group name='sand'/><image name='sand1' group='sand'/></component></package>");
        NewMap(main, "2", "100", "100");
        Assert.Equal("sand1", At(main, "tiledList/list/#0").text);
    }

    [Fact]
    public void DecorationsLayersKeysAndPathTest()
    {
        TestEnv.Reset(TestEnv.CopyAssets());
        GComponent main = OpenEditor();
        NewMap(main, "1", "100", "100");
        string box = "mapWin/MapShow/boxWin/";
        GComponent elementWin = At(main, "mapWin/MapShow/elementWin").asCom;

        // On editType page 1 a click places the selected tile as a decoration on the selected
        // layer; elementWin has one child per layer.
        Page(main, "editType", 1);
        Click(main, "mapLevel/list/#0");
        Click(main, "tiledList/list/#1");
        Click(main, box + "2@2");
        Assert.Equal("ui://Map_1/grass2", elementWin.GetChildAt(0).asCom.GetChildAt(0).icon);
        Click(main, "tiledList/list/#0");
        // Clicking a filled cell again replaces its decoration, so 2@2 now shows grass1, while 3@2
        // adds a second decoration.
        Click(main, box + "2@2");
        Click(main, box + "3@2");
        Assert.Equal(2, elementWin.GetChildAt(0).asCom.numChildren);
        Assert.Equal("ui://Map_1/grass1", elementWin.GetChildAt(0).asCom.GetChildAt(0).icon);
        // On editType page 2 a click removes the decoration under the cell.
        Page(main, "editType", 2);
        Click(main, box + "3@2");
        Assert.Equal(1, elementWin.GetChildAt(0).asCom.numChildren);

        Page(main, "editType", 1);
        Click(main, "mapLevel/addBtn");
        Click(main, "mapLevel/list/#1");
        Click(main, box + "4@2");
        // upBtn moves the new layer to index 0 and renumbers the keys: its 4@2 becomes 0@4@2 and
        // the older layer's 2@2 becomes 1@2@2.
        Click(main, "mapLevel/upBtn");
        Assert.Equal(new[] { "0@4@2", "1@2@2" }, MapEditMgr.elementDic.Keys.OrderBy(k => k));
        // The right arrow shifts the selected layer's decorations one cell in x, from 0@4@2 to
        // 0@5@2; while that layer is hidden the arrow moves nothing.
        At(main, "mapWin/MapShow").onKeyDown.Call(new InputEvent { keyCode = KeyCode.RightArrow });
        Assert.Equal(new[] { "0@5@2", "1@2@2" }, MapEditMgr.elementDic.Keys.OrderBy(k => k));
        Click(main, "mapLevel/list/#0/showButton");
        Assert.False(elementWin.GetChildAt(0).visible);
        At(main, "mapWin/MapShow").onKeyDown.Call(new InputEvent { keyCode = KeyCode.RightArrow });
        Assert.Contains("0@5@2", MapEditMgr.elementDic.Keys);
        Click(main, "mapLevel/list/#0/showButton");
        // Deleting layer 0 drops its decoration and renumbers the remaining layer to 0, leaving
        // one layer container.
        Click(main, "mapLevel/delBtn");
        Assert.Equal(new[] { "0@2@2" }, MapEditMgr.elementDic.Keys);
        Assert.Equal(1, elementWin.numChildren);
        Click(main, "mapLevel/addBtn");
        Click(main, "mapLevel/list/#1");
        Click(main, box + "4@2");
        Page(main, "editType", 2);
        Click(main, "mapLevel/list/#0");
        Click(main, box + "2@2");
        // After cxBt and the create button, layer 0, emptied by the last removal, has no
        // decorations and layer 1 keeps its one.
        Click(main, "cxBt");
        Click(main, "newMap/createBtn");
        Assert.Equal(new[] { 0, 1 }, new[] { 0, 1 }.Select(i => elementWin.GetChildAt(i).asCom.numChildren));

        Page(main, "editType", 0);
        Page(main, "boxType", 1);
        // On editType 0 with boxType 1, cells 2@1 and 2@2 become blocked.
        Click(main, box + "2@1");
        Click(main, box + "2@2");
        // On editType page 3, clicks on either side of the blocked cells add children to the box
        // window, and a third click brings the count back to where it was.
        Page(main, "editType", 3);
        GComponent boxWin = At(main, box.TrimEnd('/')).asCom;
        int tiles = boxWin.numChildren;
        Click(main, box + "1@2");
        Click(main, box + "3@2");
        Assert.True(boxWin.numChildren > tiles);
        Click(main, box + "3@1");
        Assert.Equal(tiles, boxWin.numChildren);
    }
}
