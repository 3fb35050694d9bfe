/*
 * Drives scene MonoBehaviours through TestEnv.Frames, which advances a count of frames with a
 * given delta time. At set totals of elapsed time the tests check positions, rotations, tiles,
 * survival across a scene load, and fonts. Timed tests first pass one frame with zero delta, so
 * the measured time starts from the objects' initial state. The expected numbers are those the
 * components reach at the sampled times.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

public class SceneComponentTests
{
    /// <summary>
    /// Compares vectors to within 0.001 in length, since tweened float positions seldom land
    /// exactly.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.001f, "expected " + expected + " but was " + actual);
    }

    [Fact]
    public void TweensMoveRotateAndScaleAsTheirScriptsSay()
    {
        var a = new GameObject("cubeA");
        var b = new GameObject("cubeB");
        b.transform.position = new Vector3(1, 0, 0);
        var target = new GameObject("target");
        var basics = new GameObject("basics").AddComponent<Basics>();
        basics.cubeA = a.transform;
        basics.cubeB = b.transform;
        new GameObject("sequences").AddComponent<Sequences>().target = target.transform;
        // A zero-delta frame lets the components start without time passing. The checkpoints below
        // therefore fall at exactly 1, 2 and 4 seconds (10 × 0.1, then +1, then +2).
        TestEnv.Frames(1, 0);

        TestEnv.Frames(10, 0.1f);
        // At 1 s both cubes have moved by (-2, 2, 0) from their starts at the origin and (1, 0,
        // 0). The target is at (2, 2, 0), turned 135° about y, at full scale.
        Near(new Vector3(-2, 2, 0), a.transform.position);
        Near(new Vector3(-1, 2, 0), b.transform.position);
        Near(new Vector3(2, 2, 0), target.transform.position);
        Assert.Equal(135, target.transform.eulerAngles.y, 2);
        Assert.Equal(1, target.transform.localScale.y, 3);

        TestEnv.Frames(10, 0.1f);
        // At 2 s cubeA is back at the origin, and the target has reached (4, 2, 0) with its y
        // scale down to 0.2.
        Near(Vector3.zero, a.transform.position);
        Near(new Vector3(4, 2, 0), target.transform.position);
        Assert.Equal(0.2f, target.transform.localScale.y, 3);

        TestEnv.Frames(20, 0.1f);
        // At 4 s the target has returned to the origin at full scale.
        Near(Vector3.zero, target.transform.position);
        Assert.Equal(1, target.transform.localScale.y, 3);
        foreach (var go in new[] { a, b, target, basics.gameObject }) UnityEngine.Object.Destroy(go);
    }

    [Fact]
    public void SelfRotateTurnsByDegreesASecond()
    {
        var rotate = new GameObject("rotate").AddComponent<SelfRotate>();
        rotate.y = 90;
        TestEnv.Frames(1, 0);
        // Ten 0.1 s frames make one second, so 90 degrees a second gives a y angle of 90.
        TestEnv.Frames(10, 0.1f);
        Assert.Equal(90, rotate.transform.eulerAngles.y, 2);
        UnityEngine.Object.Destroy(rotate.gameObject);
    }

    [Fact]
    public void TilemapFillsARowAFrameThenFades()
    {
        var go = new GameObject("tilemap");
        var test = go.AddComponent<TilemapTest>();
        test.tilemap = go.AddComponent<Tilemap>();
        test.baseTile = SceneMgr.CreateTile();
        test.baseTile.sprite = new Sprite();
        TestEnv.Frames(1);
        // After one frame the whole first row is set up to x = 99 while row 1 is still empty, so
        // one row of 100 tiles goes in per frame.
        Assert.NotNull(test.tilemap.GetTile(new Vector3Int(99, 0, 0)));
        Assert.Null(test.tilemap.GetTile(new Vector3Int(0, 1, 0)));

        TestEnv.Frames(99);
        var tiles = Enumerable.Range(0, 100).Select(i => (Tile)test.tilemap.GetTile(new Vector3Int(i, 99, 0))).ToList();
        // After 100 frames in all, rows 0 to 99 are full. Every tile in the last row uses the base
        // sprite, and that row holds between one and six distinct Tile objects.
        Assert.All(tiles, t => Assert.Same(test.baseTile.sprite, t.sprite));
        Assert.InRange(tiles.Distinct().Count(), 1, 6);
        // Alpha stays at 1 while rows are filling, and has begun to fall 130 frames later.
        Assert.Equal(1, test.tilemap.color.a);
        TestEnv.Frames(130);
        Assert.True(test.tilemap.color.a < 1);
        UnityEngine.Object.Destroy(go);
    }

    [Fact]
    public void StageAndGameMainOutliveASceneLoad()
    {
        var stage = new GameObject("stage").AddComponent<StageScript>();
        var main = new GameObject("main").AddComponent<GameMain>();
        var other = new GameObject("other");
        TestEnv.Frames(1);
        SceneManager.LoadScene("Battle");
        // The load destroys the plain object but keeps stage and main, and GameMain.instance
        // points at the main that survived.
        Assert.True(stage != null && main != null);
        Assert.True(other == null);
        Assert.Same(main, GameMain.instance);
        Assert.Equal("Battle", SceneManager.GetActiveScene().name);
        UnityEngine.Object.Destroy(stage.gameObject);
        UnityEngine.Object.Destroy(main.gameObject);
        TestEnv.Frames(1);
    }

    [Fact]
    public void DefaultFontGoesToEveryTextBelow()
    {
        var root = new GameObject("root").AddComponent<Text>();
        var child = new GameObject("child").AddComponent<Text>();
        var grandchild = new GameObject("grandchild").AddComponent<Text>();
        child.transform.SetParent(root.transform);
        grandchild.transform.SetParent(child.transform);
        TextUtil.defaultFont = new Font();

        TextUtil.SetAllDefaultFont(root.transform);

        // Only descendants get the font: the root's own Text keeps a null font.
        Assert.Null(root.font);
        Assert.Same(TextUtil.defaultFont, child.font);
        Assert.Same(TextUtil.defaultFont, grandchild.font);
        UnityEngine.Object.Destroy(root.gameObject);
    }
}
