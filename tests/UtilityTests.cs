/*
 * Checks stand-alone helpers: an AES round trip, JSON conversion for MapVO, HashMap and
 * StringUtil, the UUID that PlatformManager keeps, and VersionData reading its notice. Tests that
 * touch stored preferences or the data folder call TestEnv.Reset first, so they start from empty
 * state.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class UtilityTests
{
    [Fact]
    public void AesRoundTripAndEmptyInput()
    {
        byte[] plain = Encoding.UTF8.GetBytes("print('启动lua')");
        byte[] cipher = AESEncryption.AesEncrypt(plain);

        // The output is whole 16-byte blocks, and empty input gives null in both directions rather
        // than an empty array.
        Assert.Equal(0, cipher.Length % 16);
        Assert.NotEqual(plain, cipher);
        Assert.Equal(plain, AESEncryption.AesDecrypt(cipher));
        Assert.Null(AESEncryption.AesEncrypt(new byte[0]));
        Assert.Null(AESEncryption.AesDecrypt(new byte[0]));
    }

    [Fact]
    public void JsonBothWaysAndBadJson()
    {
        var vo = new MapVO { id = 3, boxArr = new[] { new[] { 1, 0 } } };
        vo.elementArr.Add(new ElementVO { name = "tree", x = 1, layers = 2 });

        // As used here, decode turns the object into JSON and encode turns JSON back into an
        // object of the given type.
        var back = (MapVO)JsonUtil.encode(JsonUtil.decode(vo), typeof(MapVO));

        Assert.Equal(3, back.id);
        Assert.Equal(1, back.boxArr[0][0]);
        // getKey joins layers, x and an unset value with @, so layers 2 and x 1 give 2@1@0.
        Assert.Equal("2@1@0", back.elementArr[0].getKey());
        // Malformed or null JSON gives null instead of throwing.
        Assert.Null(JsonUtil.encode("{bad", typeof(MapVO)));
        Assert.Null(JsonUtil.encode(null, typeof(MapVO)));
    }

    [Fact]
    public void SmallHelpers()
    {
        var map = new HashMap<string, int>();
        map.Put("a", 1);
        map.Put("a", 2);
        // Put overwrites an existing key, and Get on a missing key gives the int default of 0.
        Assert.Equal(2, map.Get("a"));
        Assert.Equal(0, map.Get("missing"));
        // subInt reads 3 characters from index 2, so ab123 gives 123. Non-digits throw
        // FormatException.
        Assert.Equal(123, StringUtil.subInt("ab123", 2, 3));
        Assert.Throws<FormatException>(() => StringUtil.subInt("abc", 0, 2));
    }

    [Fact]
    public void UuidIsKeptInPlayerPrefs()
    {
        TestEnv.Reset();
        var platform = new GameObject("platform").AddComponent<PlatformManager>();

        string uuid = platform.GetUUIDByKey();

        // The UUID is 32 lowercase hex digits, repeats on a second call, and differs for another
        // key.
        Assert.Matches("^[0-9a-f]{32}$", uuid);
        Assert.Equal(uuid, platform.GetUUIDByKey());
        Assert.NotEqual(uuid, platform.GetUUIDByKey("other"));
        UnityEngine.Object.Destroy(platform.gameObject);
    }

    [Fact]
    public void VersionDataReadsItsNotice()
    {
        string data = TestEnv.NewTempDir();
        TestEnv.Reset(data);
        var missing = new VersionData();
        using (var log = new TestEnv.Log())
        {
            // With no notice file, the log gets the not-found message and notice stays null.
            missing.RefreshData();
            Assert.True(log.Has("公告文件不存在"));
        }
        Directory.CreateDirectory(Path.Combine(data, "Editor"));
        // The notice is read from Editor/notice.txt under the data folder.
        File.WriteAllText(Path.Combine(data, "Editor/notice.txt"), "维护公告");
        var found = new VersionData();
        found.RefreshData();

        Assert.Null(missing.notice);
        Assert.Equal("维护公告", found.notice);
        Assert.Equal("https://statics.game.example/ourhome/AndroidOutput/v0.0.3/", found.androidFileUrl);
    }
}
