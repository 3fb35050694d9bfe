/*
 * Static sound helpers built over a SoundManager component taken from the GameManager object and
 * over the FairyGUI Stage. Background music clips come from a UIPackage, are cached in
 * SoundManager under their sound name and are then played. Effect clips are fetched again on every
 * call, either from the AllSounds package or from a named package. PlayAndStop switches
 * isSoundsEffect together with Stage sound; Play checks that flag, but PlaySoundName does not.
 */
using BaseFramework;
using FairyGUI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;



// 声音管理器
public class SoundsMgr
{
    private static SoundManager soundManager = null;

    /// <summary>
    /// 强制一段声音识否播放
    /// </summary>
    private static bool isSoundsEffect = true;



    //初始化 声音管理器
    static SoundsMgr()
    {
        // Runs on first use of any SoundsMgr member. If no object named GameManager exists at that
        // moment, GameObject.Find returns null and the type fails to initialize with an exception.
        soundManager = (GameObject.Find("GameManager").GetComponent(typeof(SoundManager)) as SoundManager);
    }


    //播放背景乐
    public static void PlayBg(string packName, string soundsName)
    {
        PlayBgSounds(packName, soundsName, false);
    }


    public static void PlayAndStop(bool soundsEffect, bool bgSounds)
    {
        #region 音效
        if (soundsEffect)
        {
            isSoundsEffect = true;
            Stage.inst.EnableSound();

        }
        else
        {
            isSoundsEffect = false;
            Stage.inst.DisableSound();
        }
        #endregion
    }

    public static void LoadAudioClip(string path)
    {
        soundManager.LoadAudioClip(path);
    }

    public static void AddAudioClip(string path, AudioClip value)
    {
        soundManager.Add(path, value);
    }

    static void PlayBgSounds(string packName, string soundsName, bool isClose)
    {
        if (isClose)
        {
            soundManager.PlayBacksound(soundsName, false);
        }
        else
        {
            // The cache key is the sound name alone, so a later call with the same name from a
            // different package reuses the first clip.
            if (soundManager.Get(soundsName) == null)
            {
                AudioClip value = (UIPackage.GetItemAsset(packName, soundsName) as AudioClip);
                soundManager.Add(soundsName, value);
            }
            soundManager.PlayBacksound(soundsName, true);
        }
    }

    public static void Play(string soundsName)
    {
        DebugKit.Log(soundsName);
        if (!isSoundsEffect)
        {
            return;
        }
        AudioClip sClip = (UIPackage.GetItemAsset("AllSounds", soundsName) as AudioClip);
        soundManager.Play(sClip, Vector3.zero, true);
    }


    

   
    public static void PlaySoundName(string soundsName, string packName)
    {

        DebugKit.Log(soundsName);
        AudioClip sClip = (UIPackage.GetItemAsset(packName, soundsName) as AudioClip);
        if (sClip == null)
        {
            DebugKit.Log("找不到：" + soundsName);
            return;
        }
        FairyGUI.Stage.inst.PlayOneShotSound(sClip, Stage.inst.soundVolume);

    }
}
