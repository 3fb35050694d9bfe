/*
 * Keeps a Unity object alive across scenes that passes JSON to Android native code, hands out a
 * device id kept in PlayerPrefs, and joins network hardware addresses into one string. UnityCall
 * creates the Java object on first use and reuses it afterwards.
 */
using UnityEngine;
using System.Net.Sockets;
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine.Events;
using System.Net.NetworkInformation;
using UnityEngine.UI;
using BaseFramework;
using Newtonsoft.Json.Linq;

public class PlatformManager : Manager
{
    private AndroidJavaObject _ajc;
    /// <summary>
    /// Class name given to AndroidJavaObject on the first UnityCall; changing it later has no
    /// effect because the object is cached.
    /// </summary>
    public string UnityMainActivityName = "com.galdatec.game.UnityMainActivity";

    void Awake()
    {
        GameObject.DontDestroyOnLoad(gameObject);
    }

    // Use this for initialization
    void Start()
    {

    }

    public static string ShowUrl(string url)
    {
        return null;
    }


    //调用Android 渠道包
    public string UnityCall(string jsonData)
    {
        // Built once, so later calls reuse the same Java instance.
        if (_ajc == null)
        {
            _ajc = new AndroidJavaObject(UnityMainActivityName);
        }
        string msg = _ajc.Call<string>("call_native", jsonData);

        return msg;
    }

    // 根据存储key获取UUID渠道包
    public string GetUUIDByKey(string key = "uuid")
    {
        // 如果已经缓存uuid 从本地获取
        string uuid = PlayerPrefs.GetString(key, "");
        // Empty means nothing is stored, since empty is the default passed above.
        if (uuid != "")
        {
            Debug.Log(uuid);
            return uuid;
        }

        ///否则生成新的uuid 并写入缓存
        uuid = Guid.NewGuid().ToString().Replace("-", "");
        PlayerPrefs.SetString(key, uuid);
        // Saving straight away keeps the id even if the app exits before PlayerPrefs would save on
        // its own.
        PlayerPrefs.Save();
        Debug.Log(uuid);
        return uuid;
    }

    /// <summary>
    /// 获取Mac
    /// </summary>    
    public static string GetMacAddress()
    {
        string mac = "";
        NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
        int i = 0;
        foreach (NetworkInterface networkInterface in interfaces)
        {
            String tempMac = networkInterface.GetPhysicalAddress().ToString();
            // Keeps at most five addresses, skipping empty ones and any containing six zeros in a
            // row; two cards AABB and CCDD give "AABB_CCDD".
            if (i < 5 && tempMac != "" && tempMac.IndexOf("000000") == -1)
            {
                i++;
                if (mac == "")
                    mac = tempMac;
                else
                    mac = mac + "_" + tempMac;
            }
        }
        return mac;
    }
}
