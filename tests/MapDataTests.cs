/*
 * Checks the map readers on byte buffers built by MapBytes and on files under a temporary
 * Resources/Map folder. It then tests the MyAStar grid search: paths around walls, the corner
 * rule, refused inputs and the per-frame Lua hook. Grids are indexed [x][y], and a path cell must
 * hold 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using XLua;
using Xunit;

public class MapDataTests
{
    /// <summary>width, height, then the 16-bit tile ids and barrier codes of each cell, y-major.</summary>
    static byte[] MapBytes(int width, int height, Func<int, int, short> tile, Func<int, int, short> barrier)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write(width);
        w.Write(height);
        // For a 3x2 map this is 8 header bytes, then 6 tile shorts and 6 barrier shorts: 32 bytes
        // in all.
        for (int j = 0; j < height; j++) for (int i = 0; i < width; i++) w.Write(tile(i, j));
        for (int j = 0; j < height; j++) for (int i = 0; i < width; i++) w.Write(barrier(i, j));
        return ms.ToArray();
    }

    /// <summary>
    /// Tile id is 100 + 10x + y, so cell (2,1) gets 121, (1,0) gets 110 and (0,1) gets 101.
    /// </summary>
    static readonly Func<int, int, short> Tiles = (i, j) => (short)(100 + i * 10 + j);
    /// <summary>
    /// Cell (0,0) gets barrier 10001, cell (1,0) gets 2, and every other cell gets 5.
    /// </summary>
    static readonly Func<int, int, short> Barriers = (i, j) => (short)(i == 0 && j == 0 ? 10001 : i == 1 && j == 0 ? 2 : 5);

    [Fact]
    public void GetMapDataReadsTilesAndBarriers()
    {
        // Registers tile id 121, which Tiles gives only to cell (2,1).
        SceneMgr.AddBockBox(121);
        MapObj map = SceneMgr.GetMapData(MapBytes(3, 2, Tiles, Barriers));

        Assert.Equal(3, map.maxx);
        Assert.Equal(2, map.maxy);
        Assert.Equal(121, map.titleArr[2][1]);
        Assert.Equal(10001, map.barrierArr[0][0]);
        // Barrier 10001 stays in barrierArr and blocks its cell; barrier 2 is stored as 0 yet
        // still blocks (1,0). The registered tile 121 blocks (2,1), while barrier 5 alone leaves
        // (2,0) open.
        Assert.Equal(1, map.boxArr[0][0]);
        Assert.Equal(0, map.barrierArr[1][0]);
        Assert.Equal(1, map.boxArr[1][0]);
        Assert.Equal(1, map.boxArr[2][1]);
        Assert.Equal(0, map.boxArr[2][0]);
    }

    [Fact]
    public void GetBattleDataReadsATwoByteWidthAndIgnoresBlockedTiles()
    {
        SceneMgr.AddBockBox(121);
        byte[] bytes = MapBytes(3, 2, Tiles, Barriers);
        // Byte 2 is the third byte of the little-endian int width, so the 32-bit value becomes 3 +
        // 7·65536 = 458755 while its low two bytes still read 3.
        bytes[2] = 7;

        MapObj map = SceneMgr.GetBattleData(bytes);

        Assert.Equal(3, map.maxx);
        Assert.Equal(1, map.boxArr[1][0]);
        // Unlike GetMapData, this reader leaves the registered tile 121 at (2,1) open.
        Assert.Equal(0, map.boxArr[2][1]);
    }

    [Fact]
    public void GetMapDataByIdReadsResources()
    {
        string data = TestEnv.NewTempDir();
        byte[] bytes = MapBytes(2, 2, Tiles, (i, j) => 0);
        // The same 2x2 buffer goes into all three folders that the id-based and name-based readers
        // look in.
        foreach (string path in new[] { "MapData/7.bytes", "MapNewData/7.bytes", "battleMap/b1.bytes" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(data, "Resources/Map", path)));
            File.WriteAllBytes(Path.Combine(data, "Resources/Map", path), bytes);
        }
        TestEnv.Reset(data);

        // Reads MapData/7.bytes and sets the id on the result; titleArr[1][0] is 100 + 10 = 110.
        MapObj map = SceneMgr.GetMapData(7);

        Assert.Equal(7, map.id);
        Assert.Equal(110, map.titleArr[1][0]);
        Assert.Null(SceneMgr.GetMapData(8));
        // GetNewMapData returns the file's raw bytes, not a parsed map.
        Assert.Equal(bytes, SceneMgr.GetNewMapData(7));
        Assert.Null(SceneMgr.GetNewMapData(8));
        Assert.Equal(101, SceneMgr.GetBattleMapData("b1").titleArr[0][1]);
        Assert.Null(SceneMgr.GetBattleMapData("b2"));
    }

    static MyAStar NewAStar(int[][] boxArr)
    {
        var astar = new GameObject("astar").AddComponent<MyAStar>();
        astar.SetData(boxArr);
        return astar;
    }

    [Fact]
    public void FindPathGoesAroundWalls()
    {
        var astar = NewAStar(new MyAStar().CreateBoxArr(5, 5));
        int[][] box = astar.CreateBoxArr(5, 5);
        // Column x = 2 is blocked for y 0 to 3, so the only way from (0,0) to (4,0) crosses at y =
        // 4.
        for (int j = 0; j < 4; j++) box[2][j] = 1;
        astar.SetData(box);

        List<Vector3> path = astar.FindPath(new Vector3(0, 0), new Vector3(4, 0));

        Assert.Equal(new Vector3(4, 0, 0), path[path.Count - 1]);
        var prev = Vector3.zero;
        foreach (var p in path)
        {
            // prev starts at zero, the start cell, so the first step is checked too; every step
            // moves at most one cell on each axis.
            Assert.Equal(0, box[(int)p.x][(int)p.y]);
            Assert.True(Math.Abs(p.x - prev.x) <= 1 && Math.Abs(p.y - prev.y) <= 1);
            prev = p;
        }
        Assert.Contains(path, p => p.y == 4);
        box = astar.CreateBoxArr(4, 4);
        // Blocks (2,1), which sits on the straight line from start (3,1) to goal (0,1), along with
        // three other cells; the list returned holds 4 points.
        box[0][0] = box[2][1] = box[2][3] = box[3][3] = 1;
        astar.SetData(box);
        Assert.Equal(4, astar.FindPath(3, 1, 0, 1).Count);
        UnityEngine.Object.Destroy(astar.gameObject);
    }

    [Fact]
    public void FindPathCornerRuleAndRefusals()
    {
        int[][] box = new MyAStar().CreateBoxArr(3, 3);
        box[1][0] = 2;
        var astar = NewAStar(box);

        // Cell (1,0) holds 2 and rules out the diagonal from (0,0) to (1,1), so the route has two
        // points, the start not counted. Once IsOpenCorner is set, the single diagonal step is
        // allowed.
        Assert.Equal(2, astar.FindPath(0, 0, 1, 1).Count);
        // Fractional coordinates give the same two-point answer.
        Assert.Equal(2, astar.FindPath(new Vector3(0.5f, 0), new Vector3(1, 1.5f)).Count);
        astar.IsOpenCorner = true;
        Assert.Equal(1, astar.FindPath(0, 0, 1, 1).Count);

        // Null for a start outside the grid, for a goal at x = 3 in a 3-wide grid, for equal start
        // and goal, and for a start or goal on a blocked cell.
        Assert.Null(astar.FindPath(-1, 0, 1, 1));
        Assert.Null(astar.FindPath(0, 0, 3, 1));
        Assert.Null(astar.FindPath(1, 1, 1, 1));
        Assert.Null(astar.FindPath(1, 0, 2, 2));
        Assert.Null(astar.FindPath(2, 2, 1, 0));

        // A grid from CreateBlocksBoxArr, run through GetNewBoxArr, gives no path from corner to
        // corner.
        astar.SetData(astar.GetNewBoxArr(astar.CreateBlocksBoxArr(3, 3)));
        Assert.Null(astar.FindPath(0, 0, 2, 2));
        astar.SetData(astar.CreateBoxArr(3, 3));
        // With SetMaxIndex(1), even an open 3x3 grid returns null for the far corner.
        astar.SetMaxIndex(1);
        Assert.Null(astar.FindPath(0, 0, 2, 2));
        UnityEngine.Object.Destroy(astar.gameObject);
    }

    [Fact]
    public void LuaUpdateHookRunsEachFrameWithItsPeerTable()
    {
        var astar = NewAStar(new MyAStar().CreateBoxArr(2, 2));
        var env = new LuaEnv();
        env.Global.Set("astar", astar);
        // SetUpdateFun stores a Lua function and a table that is passed back to it each frame.
        // Three frames give count 3, which Lua returns as a number that is then converted to long.
        env.DoString("peer = { count = 0 } astar:SetUpdateFun(function(t) t.count = t.count + 1 end, peer)");

        TestEnv.Frames(3);

        Assert.Equal(3L, Convert.ToInt64(env.DoString("return peer.count")[0]));
        UnityEngine.Object.Destroy(astar.gameObject);
        TestEnv.Frames(1);
    }
}
