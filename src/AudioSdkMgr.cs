/*
 * Static voice-recording facade. Init stores a two-string callback, clears isInit, sets the
 * recording and download file paths under persistentDataPath, and returns isInit. Each recording
 * and upload method, and DownloadRecordedFile, checks isInit first and returns at once when it is
 * false. The play, size and duration queries return 0 regardless. mgr is set only once the
 * component's Start has run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AudioSdkMgr : MonoBehaviour {

    //自行申请
    public static string appId = "YOUR_APP_ID";
    public static string appKey = "YOUR_APP_KEY";
    public static string userId = "1111111111";
    public static bool isInit = false;
    static Action<string, string> luaFun = null;

    static int sUid = 0;
    public static AudioSdkMgr mgr;

    public static string m_recordpath = null;
    public static string m_downloadpath = null;

    // Use this for initialization
    void Start () {
        mgr = this;
	}

    // Update is called once per frame
    void Update()
    {
        if (!isInit)
            return;
    }

    void OnApplicationPause(bool isPause)
    {
        if (!isInit)
            return;
    }

    public static void OnUpdate()
    {
        if (!isInit)
            return;
    }

    /// <summary>
    /// The random value (12345 to 22344, since int Range excludes the upper bound) is only a
    /// default. The first call stores it under TMGUserID, and later calls return that stored id.
    /// </summary>
    static public string GetUserID() {
        int productId = UnityEngine.Random.Range(12345, 22345);
        string id = PlayerPrefs.GetString("TMGUserID", productId.ToString());
        PlayerPrefs.SetString("TMGUserID", id);
        PlayerPrefs.Save();
        return id;
    }

    static public bool Init(Action<string, string> fun)
    {
        luaFun = fun;
        // This is cleared before InitFun, so the result reflects only this call and not an earlier
        // Init.
        isInit = false;
        InitFun();
        return isInit;
    }

    static private void InitFun()
    {
        m_downloadpath = Application.persistentDataPath + "/download.dat";
        m_recordpath = Application.persistentDataPath + "/recording.dat";
    }

    static public void StartRecording()
    {
        if (!isInit)
            return;
        Debug.Log("开始录制");
    }

    static public void StopRecording()
    {
        if (!isInit)
            return;
    }

    static public void CancelRecording()
    {
        if (!isInit)
            return;
    }

    public static void UploadRecordedFile()
    {
        if (!isInit)
            return;
    }

    static public string DownloadRecordedFile(string fileid, string fliePath)
    {
        // Returns an empty string when not initialized; otherwise it returns the given path
        // unchanged.
        if (!isInit)
            return "";
        return fliePath;
    }

    static public int PlayRecordedFile(string fliePath)
    {
        return 0;
    }

    static public int GetFileSize(string fliePath)
    {
        return 0;
    }
    
    static public int GetVoiceFileDuration(string fliePath)
    {
        return 0;
    }
}
