/*
 * Tests sound playback, microphone recording, PCM conversion, the audio SDK switch and platform
 * calls. A SoundManager goes on a GameObject named GameManager, and the tests read its child
 * AudioSources by index: the first plays looped background music, the second plays effects.
 * Recording tests step engine frames with chosen delta times, so recorded length follows simulated
 * time. Tests that create a GameObject destroy it and step one frame, so the destroy takes effect
 * before the next test.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using BaseFramework;
using FairyGUI;
using UnityEngine;
using Xunit;

public class AudioTests
{
    static SoundManager NewSoundManager()
    {
        return new GameObject("GameManager").AddComponent<SoundManager>();
    }

    [Fact]
    public void SoundsPlayFromPackagesThroughTheSoundManager()
    {
        TestEnv.Reset();
        SoundManager sound = NewSoundManager();
        // The AllSounds package has to be registered before any play by package name.
        UIPackage.AddPackage("UI/AllSounds");
        AudioSource[] sources = sound.gameObject.GetComponentsInChildren<AudioSource>();

        SoundsMgr.PlayBg("AllSounds", "bgm");
        // PlayBg stores the package asset in SoundManager under its item name and plays it looped
        // on the first source.
        Assert.Same(UIPackage.GetItemAsset("AllSounds", "bgm"), sound.Get("bgm"));
        Assert.True(sources[0].isPlaying && sources[0].loop && sources[0].clip == sound.Get("bgm"));
        SoundsMgr.Play("click");
        Assert.True(sources[1].isPlaying && sources[1].clip.name == "click");

        // With the first argument false, neither Play nor PlaySoundName starts a sound on the
        // Stage's source or on the effect source; sources[1] is stopped first so the check only
        // sees new plays.
        SoundsMgr.PlayAndStop(false, true);
        sources[1].Stop();
        SoundsMgr.Play("click");
        SoundsMgr.PlaySoundName("click", "AllSounds");
        Assert.False(Stage.inst.gameObject.GetComponent<AudioSource>().isPlaying || sources[1].isPlaying);
        // With the first argument true, PlaySoundName plays through the AudioSource on FairyGUI's
        // Stage, not the SoundManager's effect source.
        SoundsMgr.PlayAndStop(true, true);
        SoundsMgr.PlaySoundName("click", "AllSounds");
        Assert.True(Stage.inst.gameObject.GetComponent<AudioSource>().isPlaying && !sources[1].isPlaying);
        using (var log = new TestEnv.Log())
        {
            SoundsMgr.PlaySoundName("none", "AllSounds");
            Assert.True(log.Has("找不到：none"));
        }
        UIPackage.RemovePackage("AllSounds");
        UnityEngine.Object.Destroy(sound.gameObject);
        TestEnv.Frames(1);
    }

    [Fact]
    public void RecordingIsTrimmedAndPlayedBack()
    {
        TestEnv.Reset();
        SoundManager sound = NewSoundManager();
        string said = null;
        Assert.True(MyAudioMgr.Init((name, value) => said = name + "=" + value));
        MyAudioMgr.StartRecording();
        // 30 frames of 1/60 s are half a second; about 8000 samples matches half a second at the
        // 16000 samples per second that the 30 * 16000 check below implies.
        TestEnv.Frames(30, 1 / 60f);
        MyAudioMgr.StopRecording();

        Assert.Equal("StopRecording=1", said);
        Assert.InRange(MyAudioMgr.clipRecord.samples, 7990, 8010);
        Assert.False(Microphone.IsRecording(null));
        // Playback uses the second child source and keeps the recorded sample count.
        MyAudioMgr.PlayRecording(MyAudioMgr.GetAudioData());
        AudioSource effect = sound.gameObject.GetComponentsInChildren<AudioSource>()[1];
        Assert.True(effect.isPlaying);
        Assert.Equal(MyAudioMgr.clipRecord.samples, effect.clip.samples);
        said = null;
        MyAudioMgr.StartRecording();
        // 31 frames of 1 s each pass 30 seconds, yet the clip holds exactly 30 * 16000 = 480000
        // samples.
        TestEnv.Frames(31, 1);
        MyAudioMgr.StopRecording();
        Assert.Equal("StopRecording=1", said);
        Assert.Equal(30 * 16000, MyAudioMgr.clipRecord.samples);
        UnityEngine.Object.Destroy(sound.gameObject);
        TestEnv.Frames(1);
    }

    [Fact]
    public void ShortOrDeviceLessRecordingsAndPcmBytes()
    {
        // With isInit cleared, StartRecording does not start the microphone.
        MyAudioMgr.isInit = false;
        MyAudioMgr.clipRecord = null;
        MyAudioMgr.StartRecording();
        Assert.False(Microphone.IsRecording(null));

        string said = null;
        MyAudioMgr.Init((name, value) => said = name);
        MyAudioMgr.StartRecording();
        // A recording of a single 1 ms frame still reports StopRecording and leaves the microphone
        // off.
        EngineLoop.Step(0.001f);
        MyAudioMgr.StopRecording();
        Assert.Equal("StopRecording", said);
        Assert.False(Microphone.IsRecording(null));
        MyAudioMgr.CancelRecording();

        // With no devices StartRecording does not start; the device list is restored at once so
        // later steps see one.
        Microphone.devices = new string[0];
        MyAudioMgr.StartRecording();
        Microphone.devices = new[] { "Microphone" };
        Assert.False(Microphone.IsRecording(null));

        AudioClip clip = AudioClip.Create("tone", 4, 2, 8000, false);
        clip.SetData(new[] { 0.5f, -0.5f, 1f, -1f, 0.25f, 0f, 0.1f, -0.1f }, 0);
        // Each float is scaled by 32767 and truncated to a little-endian short: 0.5 gives 16383
        // (FF 3F), -0.5 gives -16383 (01 C0), 1 gives 7FFF, -1 gives 8001, 0.25 gives 8191 (FF
        // 1F), 0.1 gives 3276 (CC 0C) and -0.1 gives -3276 (34 F3).
        Assert.Equal(new byte[] { 0xFF, 0x3F, 0x01, 0xC0, 0xFF, 0x7F, 0x01, 0x80, 0xFF, 0x1F, 0, 0, 0xCC, 0x0C, 0x34, 0xF3 }, MyAudioMgr.AudioClipToByte(clip));
        // Bytes 12 and 13 hold the seventh sample, 0.1, as 3276, the same bytes AudioClipToByte
        // puts at that offset.
        Assert.Equal(BitConverter.GetBytes((short)3276), MyAudioMgr.ConvertAudioClipToPCM16(clip).Skip(12).Take(2).ToArray());
    }

    [Fact]
    public void AudioSdkIsOff()
    {
        TestEnv.Reset();
        // Init returns false, and GetUserID gives an equal value on repeated calls.
        Assert.False(AudioSdkMgr.Init((a, b) => { }));
        Assert.Equal(AudioSdkMgr.GetUserID(), AudioSdkMgr.GetUserID());
    }

    [Fact]
    public void PlatformCallsReachTheJavaBridgeAndJoinMacs()
    {
        var platform = new GameObject("platform").AddComponent<PlatformManager>();
        using (var log = new TestEnv.Log())
        {
            // UnityCall returns null; across both calls exactly one log line shows the activity
            // object being made, and the JSON argument is forwarded to call_native.
            Assert.Null(platform.UnityCall("{\"a\":1}"));
            platform.UnityCall("{}");
            Assert.Single(log.Lines, "AndroidJavaObject com.galdatec.game.UnityMainActivity");
            Assert.True(log.Has("AndroidJavaObject com.galdatec.game.UnityMainActivity.call_native({\"a\":1})"));
        }
        // GetMacAddress joins at most five addresses with underscores; each part is a real
        // interface address containing no 000000 run, or the whole result is one empty part.
        string[] macs = PlatformManager.GetMacAddress().Split('_');
        string[] all = NetworkInterface.GetAllNetworkInterfaces().Select(n => n.GetPhysicalAddress().ToString()).ToArray();
        Assert.InRange(macs.Length, 1, 5);
        Assert.All(macs, m => Assert.True(m == "" && macs.Length == 1 || all.Contains(m) && !m.Contains("000000")));
        UnityEngine.Object.Destroy(platform.gameObject);
        TestEnv.Frames(1);
    }
}
