/*
 * RefreshData reads Editor/notice.txt under the data path into notice; if the file is missing, it
 * logs an error and keeps the old notice. It then sets the version and builds both download URLs
 * with it as the folder name, ending in "/v0.0.3/".
 */
using BaseFramework;
using System.IO;
using UnityEngine;

[System.Serializable]
public class VersionData
{
    public string androidFileUrl;
    public string iosFileUrl;
    public string vrsion;
    public string notice;
    public void RefreshData()
    {
        string txtpath = Application.dataPath + "/Editor/notice.txt"; 
        if (File.Exists(txtpath))
        {
            StreamReader sr = File.OpenText(txtpath);
            string str = sr.ReadToEnd();

            sr.Close();

            notice = str;
        }
        else
        {
            Debug.LogError("公告文件不存在！！");
        }

        vrsion = "v0.0.3";
        androidFileUrl = "https://statics.game.example/ourhome/AndroidOutput/" + vrsion + "/";
        iosFileUrl = "https://statics.game.example/ourhome/IOSOutput/" + vrsion + "/";
    }
}
