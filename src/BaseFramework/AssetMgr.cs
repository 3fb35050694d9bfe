/*
 * Runs the startup resource pipeline and serves loaded assets to the rest of the game. Init stores
 * the host AppView and a completion callback, then InitLoadFiles may ask the server for a version
 * flag before LoadUpdateFiles picks a route: fetch files.txt from the web, run the
 * OnUpdateResource coroutine that diffs the remote list against local MD5s and downloads changed
 * files, or skip straight on. Every route ends in the chain LoadXml → LoadLua → LoadProtos →
 * InitComfun, which loads Server.xml, luatemp.bytes and protos.bytes from the web, the data path
 * or streaming assets depending on AppConst flags. Shared static state includes fileVdataMap
 * (bundle name to version data, built from files.txt), the AllResMap loader cache and the model
 * caches. Init must run first, because the coroutines need LoadMonoBehaviour and the chain ends by
 * calling InitComfun.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Text;

namespace BaseFramework
{
    /// <summary>
    /// Holds only static state and methods apart from CheckUpdateLua, which is an instance method.
    /// All state is therefore shared by every caller for the whole run.
    /// </summary>
    public class AssetMgr
    {
    	/// <summary>
    	/// Maps a lowercased bundle name, cut at its first '.', to the path, version data and size
    	/// read from files.txt. SetFileMap fills it; LoadUpdateFiles and LoadFilesCom clear it
    	/// first.
    	/// </summary>
    	static HashMap<string,FileVdataInfo> fileVdataMap = new HashMap<string, FileVdataInfo>();

        /// <summary>
        /// Host behaviour used to start the update coroutines. It stays null until Init runs.
        /// </summary>
        public static AppView LoadMonoBehaviour = null;
        /// <summary>
        /// Parsed Server.xml. It stays null until SetComfigXml succeeds, and GetComfigXml returns
        /// "" while it is null.
        /// </summary>
        private static System.Xml.XmlDocument ComFigXml = null;

        /// <summary>
        /// Adds a trailing slash so callers can append a file name directly, as LoadDataPath and
        /// LoadWeb do in isHH mode.
        /// </summary>
        public static string GetWWWStreamingAssetsPath()
        {
            return Application.streamingAssetsPath + "/";
        }

        //初始化===================
        static Action InitComfun = null;
        /// <summary>
        /// Stores the callback that LoadProtos or LoadProtosCom invokes once the whole load chain
        /// finishes, then starts the chain.
        /// </summary>
        public static void Init(AppView monoBehaviour, Action comfun)
        {
            InitComfun = comfun;
            LoadMonoBehaviour = monoBehaviour;
            string UTIL_PATH = Application.streamingAssetsPath + "/";
            

            InitLoadFiles();
        }

        /// <summary>
        /// Error handler for a local Server.xml load. It logs the path and still restarts
        /// InitLoadFiles, so startup goes on without the config.
        /// </summary>
        static void LoadXmlError(LoaderBytesVO loader)
        {
            Debug.Log("加载本地Server.xml出错"+ loader.resPath);
            
            InitLoadFiles();
        }

        /// <summary>
        /// Takes the raw bytes, stores the parsed config, then rejoins the startup flow at
        /// InitLoadFiles.
        /// </summary>
        static void LoadXmlCom(object data)
        {
            SetComfigXml(data as byte[]);

            InitLoadFiles();
        }

        /// <summary>
        /// Handles the Server.xml result inside LoadXml. Web loaders give their bytes through
        /// GetWebData, while local loaders from LoadDataPath hold a byte array in data. LoadLua
        /// always follows, so the chain continues even when no data arrived.
        /// </summary>
        static void LoadXmlCom2(LoaderBytesVO loader)
        {
            if (loader.data != null)
            {
                SetComfigXml(loader.IsWWW() ? loader.GetWebData() : loader.data as byte[]);
            }
            LoadLua();
        }

        /// <summary>
        /// Parses UTF-8 bytes into ComFigXml and updates AppConst.WebUrl from the first WebUrl
        /// element. A null input returns right after the log, which leaves the previous document in
        /// place.
        /// </summary>
        static void SetComfigXml(byte[] bytes)
        {
            Debug.Log("load Server.xml end!");
            if (bytes == null)
            {
                return;
            }
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.LoadXml(Encoding.UTF8.GetString(bytes, 0, bytes.Length));
            ComFigXml = xml;
            
            // Reads the first element of each tag.
            string WebIP = xml.GetElementsByTagName("ip").Item(0).InnerText;
            string WebPort = xml.GetElementsByTagName("port").Item(0).InnerText;
            string WebUrl = xml.GetElementsByTagName("WebUrl").Item(0).InnerText;

            Debug.Log(" AppConst.WebIP" + AppConst.WebIP+"");
            string cdnPath = "";
            // The "Android/" folder is appended to the XML URL whatever the running platform is.
            cdnPath = "Android/";
            WebUrl += cdnPath;
            // When IsLocalUrl is set, the URL from the XML is only logged and AppConst.WebUrl
            // keeps its current value.
            if (!AppConst.IsLocalUrl)
            {
                AppConst.WebUrl = WebUrl;
            }
            Debug.Log("WebUrl:===" + WebUrl);
        }

        /// <summary>
        /// Returns the inner text of the first element with the given tag name. It returns "" when
        /// no XML has loaded or when no element matches.
        /// </summary>
        public static string GetComfigXml(string stName)
        {
            if (ComFigXml == null)
            {
                return "";
            }
            System.Xml.XmlNodeList xmlList = ComFigXml.GetElementsByTagName(stName);
            if (xmlList == null)
            {
                return "";
            }
            System.Xml.XmlNode xmlnode = xmlList.Item(0);
            if (xmlnode == null)
            {
                return "";
            }
            return xmlnode.InnerText;
        }

        /// <summary>
        /// Entry point of the startup flow. It normalises WebUrl and, unless isHH is already set,
        /// asks the server which mode to use before calling LoadUpdateFiles.
        /// </summary>
        public static void InitLoadFiles()
        {
            AppConst.WebUrl = FormatPath(AppConst.WebUrl);
            // If isHH is already true the server query is skipped and LoadUpdateFiles runs at
            // once.
            if (!AppConst.isHH)
            {
                Dictionary<string, string> datas = new Dictionary<string, string>();
                datas.Add("cmdid","1009");
                datas.Add("platform", Application.platform.ToString());

                
                string webUrl = "";
                if (AppConst.isHttps)
                {
                    webUrl = "https://" + AppConst.WebIP + ":" + (AppConst.WebPort + 20000) + "/";
                }
                else
                {
                    webUrl = "http://" + AppConst.WebIP + ":" + (AppConst.WebPort) + "/";
                }
                
                
                
                // A state of "0" marks a failed request. The failure window is shown and the chain
                // stops there, so LoadUpdateFiles is never called.
                HttpManager.mgr.HttpRequest(1, webUrl, datas, (string state, string str) =>
                {
                    if (state == "0")
                    {
                        Debug.Log(str + "==请求出错了:" + state + "==");
                        StaticLoadingResWin.instance.Show();
                        StaticLoadingResWin.instance.OnUpdateFailed("");
                        return;
                    }
                    Debug.Log(str + "==请求结果:");
                    
                    // Expects a JSON object whose "value" is an underscore-separated string of app
                    // version, type and login UI number. A missing or null value becomes "".
                    Dictionary<string, object> dict = JsonUtil.encode(str,typeof(Dictionary<string, object>)) as Dictionary<string, object>;
                    string value = dict["value"]?.ToString()??"";
                    
                    string[] vs = value.Split('_');
                    string version = Application.version;
                    // Example: value "1.2.3_1_2" with app version 1.2.3 sets isHH, and the rest is
                    // ignored. With app version 1.2.4, type "1" turns on DynamicUpdate and
                    // isLoadFile, and loginUiType becomes 2.
                    if (vs[0] == version)
                    {
                        AppConst.isHH = true;
                    }
                    if (!AppConst.isHH)
                    {
                        if (vs.Length > 1)
                        {
                            string type = vs[1];
                            // Type "1" enables per-file dynamic loading with local MD5-checked
                            // copies. Type "2" disables both flags. Any other type leaves them
                            // unchanged.
                            if (type == "1")
                            {
                                AppConst.DynamicUpdate = true;
                                AppConst.isLoadFile = true;
                            }
                            else if (type == "2")
                            {
                                AppConst.DynamicUpdate = false;
                                AppConst.isLoadFile = false;
                            }
                        
                            if (vs.Length > 2)
                            {
                                // int.Parse throws if the third part is not numeric.
                                AppConst.loginUiType = int.Parse(vs[2]);
                            }
                        }
                    }
                    LoadUpdateFiles();
                });
            }
            else
            {
                LoadUpdateFiles();
            }
        }

        /// <summary>
        /// Chooses the update route from the AppConst flags. Web or isHH builds fetch files.txt
        /// through LoadWeb. Other update builds run the download coroutine. Non-update builds go
        /// straight to UI init and LoadXml.
        /// </summary>
        static void LoadUpdateFiles()
        {
            fileVdataMap.Clear();
            if (AppConst.UpdateMode)
            {
                if (AppConst.isWeb || AppConst.isHH)
                {
                    // The current time is passed as the version value, so each request for
                    // files.txt carries a different ?v= query string. In isHH mode LoadWeb reads
                    // from streaming assets instead, and this value is unused.
                    string times = System.DateTime.Now.ToString("yyyymmddhhmmss");
                    string path = "files.txt";
                    Debug.Log("LoadUpdate" + path);
                    LoaderBytesVO loader = LoadWeb(path, times, typeof(TextAsset), LoadFilesCom);
                    if (loader != null)
                    {
                        Debug.Log("LoadUpdatecom===" + path);
                        // The loading window tracks this loader's progress; LoadFilesCom continues
                        // the flow when it completes.
                        StaticLoadingWin.instance.ShowUI("Loadfiles", loader);
                    }
                }
                else
                {
                    Debug.Log("==========正在检查更新文件50");
                    StaticLoadingResWin.instance.ShowUI("正在检查更新文件", 50);
                    ShowLogoWin.SetIndex();
                    // Continues asynchronously in OnUpdateResource, which ends in DownloadUpdata
                    // or LoadXml.
                    CheckUpdateResource();
                }
            }
            else
            {
                UIMgr.Init();
                LoadXml();
            }
        }

        /// <summary>
        /// Rebuilds fileVdataMap from the downloaded files.txt. It then loads the font bundle,
        /// using its version data when listed, or skips that in isHH mode. Both routes reach
        /// LoadTtfCom.
        /// </summary>
        static void LoadFilesCom(LoaderBytesVO loader)
        {
            fileVdataMap.Clear();
            SetFileMap(loader.GetWebText());
            if (AppConst.isHH)
            {
                LoadTtfCom(null);
            }
            else
            {
                string resName = "fonts.unity3d";
                string vData = "";

                FileVdataInfo fontInfo = GetFileBundleInfoAllName(resName);
                if (fontInfo != null)
                {
                    vData = fontInfo.vData;
                }
                //加载字体
                LoaderBytesVO loader2 = LoadWeb(resName, vData, typeof(AssetBundle), LoadTtfCom);
                if (loader2 != null)
                {
                    StaticLoadingWin.instance.ShowUI("Loadfonts", loader2);
                }
            }
        }


        //检查更新资源
        public static void CheckUpdateResource()
        {
            if (AppConst.isWeb)
            {
                return;
            }
            LoadMonoBehaviour.StartCoroutine(OnUpdateResource());
        }
        /// <summary>
        /// Result flag for lua-mode checks. OnUpdateResource sets it when the app version is behind
        /// or luatemp changed, and CheckUpdateLua resets it before each check.
        /// </summary>
        public static bool isUpdateLua = false;
        /// <summary>
        /// Starts the coroutine in lua mode only for update builds outside debug mode and not isHH.
        /// Because the coroutine runs asynchronously, callers must read isUpdateLua after it
        /// finishes.
        /// </summary>
        public void CheckUpdateLua()
        {
            if (AppConst.UpdateMode && !AppConst.DebugMode)
            {
                if (AppConst.isHH)
                {
                    return;
                }
                isUpdateLua = false;
                LoadMonoBehaviour.StartCoroutine(OnUpdateResource(true));
            }
        }

        /// <summary>
        /// Total of the size column, in bytes, for every file queued for download. It is reset at
        /// the start of each check and shown through Util.CountSize.
        /// </summary>
        public static long allsize = 0;
        public static long downSize = 0;
        /// <summary>
        /// resPath of each completed download, appended by OnDownloadCompleted and queried by
        /// IsDownOK.
        /// </summary>
        static List<string> downloadFiles = new List<string>();
        /// <summary>
        /// Raw files.txt lines ("path|md5|size") still to fetch. DownloadUpdata reorders them and
        /// cUpdataIndex walks them.
        /// </summary>
        static List<string> updateFiles = null;
        /// <summary>
        /// Maps each queued local file path to the MD5 expected from files.txt. OnDownloadCompleted
        /// checks downloads against it.
        /// </summary>
        static HashMap<string, string> remoteMd5Map = new HashMap<string, string>();
        /// <summary>
        /// Index of the next entry in updateFiles. BeginDownload advances it before each download.
        /// </summary>
        static int cUpdataIndex = 0;
        /// <summary>
        /// Number of priority entries (luatemp, protos.bytes, Server.xml) that DownloadUpdata moved
        /// to the front of updateFiles.
        /// </summary>
        static int initLuaSize = 0;
        /// <summary>
        /// Fetches files.txt, compares the app version with the header line, then queues every file
        /// whose local copy is missing or has a different MD5. In lua mode it only sets isUpdateLua
        /// and never downloads. Otherwise it ends in DownloadUpdata, or in LoadXml when
        /// DynamicUpdate is on.
        /// </summary>
        static IEnumerator OnUpdateResource(bool isLua = false)
        {
            allsize = 0;
            downSize = 0;
            string str2 = "正在校验资源更新列表";
            StaticLoadingResWin.instance.ShowMessage(str2);
            downloadFiles.Clear();
            string dataPath = Util.DataPath; //数据目录
            string url = AppConst.WebUrl;

            Debug.Log("==========" + str2);
            // Kept in a field because BeginDownload appends the same query string to every file
            // URL of this pass.
            random = System.DateTime.Now.ToString("yyyymmddhhmmss");
            random = "?v=" + random;
            string listUrl = url +"files.txt"+ random;
            Debug.Log(" ==========LoadUpdate---->>>" + listUrl);
            UnityWebRequest www = UnityWebRequest.Get(listUrl);
            yield return www.SendWebRequest();

            while (!www.isDone)
            {
                StaticLoadingResWin.instance.SetBarValue(www.downloadProgress * 100);
                yield return 1;
            }
            // Protocol or connection errors show the failure window with the list URL and end the
            // coroutine.
            if (www.result == UnityWebRequest.Result.ProtocolError || www.result == UnityWebRequest.Result.ConnectionError)
            {
                    StaticLoadingResWin.SetIndex();
                    StaticLoadingResWin.instance.OnUpdateFailed(listUrl);
                    yield break;
            }
            else if (www.isDone)
            {
                    if (!Directory.Exists(dataPath))
                    {
                        Directory.CreateDirectory(dataPath);
                    }

                Debug.Log("==========加载成功" + listUrl);
                // Copy of the last files.txt whose downloads all finished. BeginDownload writes it
                // only when the queue is fully processed and fileByte is non-null.
                string local_files_temp_path = Util.DataPath +"files-temp.txt";

                fileByte = www.downloadHandler.data;
                bool isTempFile = false;
                // If the new list has the same MD5 as the saved copy, fileByte is cleared and
                // isTempFile stays false. The per-file scan is then skipped, because that list was
                // already applied.
                if (!File.Exists(local_files_temp_path))
                    {
                        isTempFile = true;
                    }
                    else
                    {
                        string md51 = Util.md5file(local_files_temp_path);

                        string md52 = Util.md5Byte(fileByte);
                        if (md51.Equals(md52))
                        {
                            fileByte = null;
                            Debug.Log("files-temp:::" + md52);
                        }
                        else
                        {
                            isTempFile = true;
                        }
                    }

                // The map is rebuilt from the new list even when the scan is skipped, so version
                // lookups stay current.
                updateFiles = new List<string>();
                remoteMd5Map.Clear();
                string filesText = www.downloadHandler.text;
                SetFileMap(filesText);
                if (isTempFile)
                {
                    string[] files = filesText.Split('\n');
                    str2 = "资源更新列表校验完成";
                    StaticLoadingResWin.instance.ShowMessage(str2);
                    // The header line has the form "BundleVersion|appVersion|downUrl" with an
                    // optional "|officialUrl". When it is present, initIndex becomes 1 so the loop
                    // below skips it.
                    string bundleVersion = files[0];
                    int initIndex = 0;
                    string[] bundleVersions = bundleVersion.Split('|');
                    if (bundleVersions[0] == "BundleVersion")
                    {
                        AppConst.DownUrl = bundleVersions[2];
                        if (bundleVersions.Length > 3)
                        {
                            AppConst.OfficialUrl = bundleVersions[3];
                        }
                        initIndex++;
                        string version = Application.version;
                        // Versions with a different number of segments always count as outdated,
                        // unless AppQd is "qx".
                        if (version != bundleVersions[1])
                        {
                            String[] Lversions = version.Split('.');
                            String[] Rversions = bundleVersions[1].Split('.');
                            if (Lversions.Length != Rversions.Length)
                            {
                                if (AppConst.AppQd != "qx")
                                {
                                    // In lua mode a version mismatch only raises the flag, and no
                                    // UI is shown.
                                    if (isLua)
                                    {
                                        isUpdateLua = true;
                                        yield break;
                                    }
                                    else { 
                                        // 需要更新
                                        StaticLoadingResWin.SetIndex();
                                        StaticLoadingResWin.instance.OnUpdateErrFailed("版本号不对应,请下载最新app");
                                        yield break;
                                    }
                                }
                            }
                            else
                            {
                                // Compares segments numerically from the left and stops at the
                                // first one where the remote value is smaller. Example: local
                                // 1.2.9 against remote 1.3.0 finds 3 > 2 and requires a new app,
                                // while local 1.3.0 against remote 1.2.9 breaks at 2 < 3.
                                // Unparseable segments count as 0.
                                for (int i = 0; i < Lversions.Length; i++)
                                {
                                    int Lint = 0;
                                    int Rint = 0;
                                    int.TryParse(Lversions[i], out Lint);
                                    int.TryParse(Rversions[i], out Rint);
                                    if (Rint < Lint)
                                    {
                                        break;
                                    }
                                    if (Rint > Lint && AppConst.AppQd != "qx")
                                    {
                                        if (isLua)
                                        {
                                            isUpdateLua = true;
                                            yield break;
                                        }
                                        else
                                        {
                                            // 需要更新
                                            StaticLoadingResWin.SetIndex();
                                            StaticLoadingResWin.instance.OnUpdateErrFailed("版本号不对应,请下载最新app");
                                            yield break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                    // With DynamicUpdate on, nothing is downloaded here. Bundles are fetched
                    // later, one at a time, by LoadWeb and LoadAssetBundle.
                    if (!isLua && AppConst.DynamicUpdate)
                    {
                        UIMgr.Init();
                        LoadXml();
                        yield break;
                    }
                    // Each data line has the form "path|md5|size".
                    for (int i = initIndex; i < files.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(files[i]))
                        {
                            string[] keyValue = files[i].Split('|');
                            string f = keyValue[0];
                            // Skips manifest entries. A result greater than 0 means the text
                            // appears after the first character.
                            if (f.IndexOf(".manifest") > 0)
                            {
                                continue;
                            }
                            // Lines were split on '\n' only, so Trim also removes a trailing '\r'
                            // from lists saved with CRLF endings.
                            string localfile = (dataPath + f).Trim();
                            // Entries that resolve outside the data directory, for example through
                            // "..", are logged and skipped.
                            if (!IsUnderFolder(dataPath, localfile))
                            {
                                Debug.LogError("文件路径不在数据目录内==" + f);
                                continue;
                            }
                            string path = Path.GetDirectoryName(localfile);
                            if (!Directory.Exists(path))
                            {
                                Directory.CreateDirectory(path);
                            }
                            string fileUrl = url + keyValue[0];
                            // A file is queued if it is missing or if its MD5 differs. A
                            // mismatched file is deleted first, so a failed download cannot leave
                            // a stale copy that looks valid.
                            bool canUpdate = !File.Exists(localfile);
                            if (!canUpdate)
                            {
                                string remoteMd5 = keyValue[1].Trim();
                                string localMd5 = Util.md5file(localfile);
                                canUpdate = !remoteMd5.Equals(localMd5);
                                if (canUpdate) File.Delete(localfile);
                            }
                            if (canUpdate)
                            {
                                //下载
                                
                                allsize+=long.Parse(keyValue[2]);
                                updateFiles.Add(files[i]);
                                Debug.Log("要下载的==" + localfile);

                                string remoteMd5sd = keyValue[1].Trim();
                                remoteMd5Map.Put(localfile, remoteMd5sd);
                                
                                // In lua mode only a changed luatemp entry ends the scan with the
                                // flag set. Other changed files are still queued, but lua mode
                                // never downloads them.
                                if (isLua && localfile.IndexOf("luatemp") != -1)//只更新luatemp.bytes
                                {
                                    isUpdateLua = true;
                                    yield break;
                                }
                            }
                        }
                    }
                }
                if (isLua)
                {
                    yield break;
                }
                // Reached when the scan was skipped or completed. DynamicUpdate still bypasses the
                // bulk download.
                if (AppConst.DynamicUpdate)
                {
                    UIMgr.Init();
                    LoadXml();
                    yield break;
                }
                DownloadUpdata(dataPath, random);
            }
        }
        public static string random;

        /// <summary>
        /// Resolves both paths with GetFullPath and checks the prefix ordinally, which is
        /// case-sensitive. The added separator keeps "/data/app" from matching "/data/appx/f". An
        /// empty base folder stands for the current directory.
        /// </summary>
        private static bool IsUnderFolder(string baseFolder, string filePath)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(filePath);
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        static void SetFileMap(string filesText)
        {
            string[] files = filesText.Split('\n');
            for (int i = 0; i < files.Length; i++)
            {
                if (!string.IsNullOrEmpty(files[i]))
                {
                    string[] keyValue = files[i].Split('|');
                    FileVdataInfo fdInfo = new FileVdataInfo ();
                    if (keyValue != null && keyValue.Length > 1)
                    {
                        fdInfo.bundleName = keyValue[0];
                        fdInfo.vData = keyValue[1];

                        
                        if (keyValue.Length > 2)
                        {
                                fdInfo.size = keyValue[2];
                        }
                        string keyname = fdInfo.bundleName.Split('.')[0]??"";
                        keyname = keyname.ToLower();
                        fileVdataMap.Put(keyname, fdInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Raw bytes of the last downloaded files.txt. It is cleared when it matches the saved copy
        /// or when a download fails its MD5 check, so files-temp.txt is then not rewritten.
        /// </summary>
        public static byte[] fileByte;
        /// <summary>
        /// Moves the priority entries to the front of the queue and then starts downloading, or
        /// shows the total size first on a mobile network. Insert(0) reverses their order: [a,
        /// luatemp, b, protos] becomes [protos, luatemp, a, b], with initLuaSize 2.
        /// </summary>
        static void DownloadUpdata(string dataPath, string random)
        {
            string msgshow = Util.CountSize(allsize);

            cUpdataIndex = 0;
            initLuaSize =0;
            if(updateFiles!=null&&updateFiles.Count>0)
            {
                List<string> newList = new List<string>();
                for (int i = 0; i < updateFiles.Count; i++)
                {
                    string updateFile = updateFiles[i];
                    if (updateFile.Contains("luatemp") || updateFile.Contains("protos.bytes") || updateFile.Contains("Server.xml"))
                    {
                        initLuaSize++;
                        newList.Insert(0, updateFile);
                    }
                    else
                    {
                        newList.Add(updateFile);
                    }
                }
                updateFiles = newList;
            }
            if (allsize > 0) {
                StaticLoadingResWin.SetIndex();
                StaticLoadingResWin.instance.ShowSize(msgshow);
                // On a carrier data network only the size prompt is shown, and BeginDownload is
                // not called from here.
                if (Application.internetReachability==NetworkReachability.ReachableViaCarrierDataNetwork)
                {
                    StaticLoadingResWin.instance.UpdateAllSize(msgshow);
                }
                else
                {
                    BeginDownload();
                }
            } else
            {
                BeginDownload();
            }

        }
        //是否下载的文件
        static bool IsDownOK(string file)
        {
            return downloadFiles.Contains(file);
        }

        public static bool isLuaUpdate = false;
        /// <summary>
        /// Downloads one queued file per call. OnDownloadCompleted calls this method again, so the
        /// queue is processed one file after another, each step driven by the previous callback.
        /// </summary>
        public static void BeginDownload()
        { //开始下载
            string dataPath = Util.DataPath; //数据目录
            int count = 0;
            if (updateFiles != null)
            {
                count = updateFiles.Count;
            }
            // With isLuaUpdate false, the pass ends once the priority files are done, or at once
            // if there are none, and continues with LoadXml. The remaining entries stay
            // undownloaded. Since count is never below initLuaSize, this check always fires before
            // the completion branch while isLuaUpdate is false.
            if (!isLuaUpdate && cUpdataIndex >= initLuaSize)
            {
                StaticLoadingResWin.instance.ShowMessage("快速更新中!!");
                LoadXml();
                return;
            }
            // Full completion: it saves files-temp.txt so the next launch can skip the scan, then
            // notifies AppView.
            if (cUpdataIndex >= count)
            {
                remoteMd5Map.Clear();
                if (fileByte != null)
                {
                    File.WriteAllBytes(Util.DataPath + "files-temp.txt", fileByte);
                }
                StaticLoadingResWin.instance.ShowMessage("更新完成!!");

                AppView.OnResAllUpdateCom();
                return;
            }
            string keyValue = updateFiles[cUpdataIndex];
            // The index advances before the download starts, so the progress text is 1-based; for
            // example, "2/5" while the second entry loads.
            cUpdataIndex++;
            if (string.IsNullOrEmpty(keyValue))
            {
                BeginDownload();
                return;
            }
            string url = AppConst.WebUrl;
            string[] keys = keyValue.Split('|');
            string f = keys[0];
            string localfile = (dataPath + f).Trim();
            if (!IsUnderFolder(dataPath, localfile))
            {
                Debug.LogError("文件路径不在数据目录内==" + f);
                BeginDownload();
                return;
            }

            // random already begins with "?v=", so the file URL gets the same query string as the
            // list request.
            string fileUrl = url + keys[0] + random;
            Debug.Log("正在下载文件>>>" + fileUrl);
            string tipstr = "正在下载第" + cUpdataIndex + "/" + count + "个文件";
            StaticLoadingResWin.instance.ShowMessage(tipstr);
            // OnDownloadCompleted uses loader.resName as the local path it writes to and looks up
            // in remoteMd5Map.
            LoaderBytesVO loader = DownloadRes(fileUrl, localfile, OnDownloadCompleted);
            StaticLoadingResWin.instance.ShowProgress(loader);

        }
        //下载完成
        static void OnDownloadCompleted(LoaderBytesVO loader)
        {

            UnityWebRequest request = loader.data as UnityWebRequest;
            File.WriteAllBytes(loader.resName, request.downloadHandler.data);
            if (remoteMd5Map.ContainsKey(loader.resName))
            {
                string remoteMd5 = remoteMd5Map.Get(loader.resName);
                string localMd5 = Util.md5file(loader.resName);
                if (remoteMd5 != localMd5)
                {
                    //更新错误
                    fileByte = null;
                    StaticLoadingResWin.instance.OnUpdateFailed("");
                    return;
                }
            }



            if (zipTypeRes.Count > 0)
            {
                // Sets to true every registered key that appears anywhere in the local file path.
                foreach (string key in zipTypeRes.Keys)
                {
                    if (loader.resName.IndexOf(key) != -1)
                    {
                        zipTypeRes.Put(key, true);
                    }
                }
            }


            downloadFiles.Add(loader.resPath);
            loader.Dispose();
            BeginDownload();
        }

        /// <summary>
        /// Stays null until LoadTtfCom receives a loader. Until then GetFonts falls back to
        /// Resources.
        /// </summary>
        static AssetBundle FontsAssetBundle = null;

        /// <summary>
        /// Without the bundle, it loads from Resources/Fonts/&lt;name&gt;. With the bundle, it
        /// loads the asset path ending in ".TTF", so the name must match that stored path.
        /// </summary>
        public static Font GetFonts(string fontName)
        {
            Font fontData;
            if (FontsAssetBundle == null)
            {
                fontData = Resources.Load("Fonts/" + fontName, typeof(Font)) as Font;
            }
            else
            {
                fontData = FontsAssetBundle.LoadAsset<Font>("Assets/Resources/Fonts/" + fontName + ".TTF");
            }
            return fontData;
        }

        //加载字体
        static void LoadTtfCom(LoaderBytesVO loader)
        {

            if (loader != null)
            {
                FontsAssetBundle = loader.data as AssetBundle;
            }
            UIMgr.Init();
            LoadXml();
        }

        /// <summary>
        /// Lowercases the path and turns '/' into '@' to match the keys from files.txt. Example:
        /// "UI/Main" becomes "ui@main". Returns null when the path is not listed.
        /// </summary>
        public static FileVdataInfo GetFileBundleInfo(string pathName)
        {
            string  key = pathName.ToLower();
            key = key.Replace("/", "@");
            if (!fileVdataMap.ContainsKey(key))
            {
                return null;
            }
            return fileVdataMap[key];
        }
        /// <summary>
        /// Cuts the name at its first '.' before the lookup, so "Server.xml" is found under
        /// "server".
        /// </summary>
        public static FileVdataInfo GetFileBundleInfoAllName(string pathName)
        {
            return GetFileBundleInfo(pathName.Split('.')[0]??"");
        }

        /// <summary>
        /// First link of the config chain. Server.xml comes from the web (web or dynamic builds),
        /// from the data path (other update builds), or is skipped. Each route leads to LoadLua,
        /// except when the web request is still pending.
        /// </summary>
        private static void LoadXml()
        {

            Debug.Log("load Xml!");
            if (AppConst.UpdateMode && !AppConst.isHH)
            {
                string pathName = "Server.xml";
                if (AppConst.isWeb || AppConst.DynamicUpdate)
                {
                    string vData = "";
                    FileVdataInfo tempFdi = GetFileBundleInfoAllName(pathName);
                    if (tempFdi != null)
                    {
                        vData = tempFdi.vData;

                        // LoadXmlError2 handles failure, so a missing web config still lets the
                        // chain continue.
                        LoaderBytesVO loader = AssetMgr.LoadWeb(tempFdi.bundleName, vData, typeof(TextAsset), LoadXmlCom2, null, LoadXmlError2);
                        if (loader != null)
                        {
                            GameFGUI<LoadingWin>.instance.ShowUI("正在加载配置数据。。。", loader);
                        }
                    }
                    else
                    {
                        Debug.Log("找不到 Server.xml");
                        LoadLua();
                    }
                }
                else
                {
                    // LoadDataPath returns null when the file is missing, without invoking the
                    // callback. Otherwise it has already called LoadXmlCom2 synchronously.
                    if (AssetMgr.LoadDataPath(pathName, pathName, typeof(TextAsset), LoadXmlCom2, null) == null)
                    {
                        LoadLua();
                    }
                }
                
            }
            else
            {
                LoadLua();
            }
        }

        static void LoadXmlError2(LoaderBytesVO loader)
        {
            Debug.Log("加载网络Server.xml出错" + loader);
            LoadLua();
        }

        /// <summary>
        /// Loads the script bundle, from streaming assets in isHH mode or from the web or data path
        /// otherwise. LoadLuaCom then moves on to LoadProtos. Non-update builds go straight to
        /// LoadProtos.
        /// </summary>
        private static void LoadLua()
        {
            if (AppConst.UpdateMode)
            {
                string pathName = "luatemp.bytes";
                if (AppConst.isHH)
                {
                    LoadDataPath(pathName, pathName, typeof(AssetBundle), LoadLuaCom);
                }
                else
                {

                    if (AppConst.isWeb || AppConst.DynamicUpdate)
                    {
                        string vData = "";
                        FileVdataInfo tempFdi = GetFileBundleInfoAllName(pathName);
                        if (tempFdi != null)
                        {
                            vData = tempFdi.vData;

                            LoaderBytesVO loader = AssetMgr.LoadWeb(tempFdi.bundleName, vData, typeof(AssetBundle), LoadLuaCom);
                            if (loader != null)
                            {
                                GameFGUI<LoadingWin>.instance.ShowUI("正在加载脚本数据。。。", loader);
                            }
                        }
                    }
                    else
                    {
                        LoadDataPath(pathName, pathName, typeof(AssetBundle), LoadLuaCom);
                    }
                }
            }
            else
            {
                LoadProtos();
            }
        }
        /// <summary>
        /// Same routing as LoadLua, for protos.bytes. Non-update builds call the Init callback
        /// directly.
        /// </summary>
        private static void LoadProtos()
        {
            if (AppConst.UpdateMode)
            {
                string pathName = "protos.bytes";
                if (AppConst.isHH)
                {
                    LoadDataPath(pathName, pathName, typeof(AssetBundle), LoadProtosCom);
                }
                else
                {

                    if (AppConst.isWeb || AppConst.DynamicUpdate)
                    {
                        string vData = "";
                        FileVdataInfo tempFdi = GetFileBundleInfoAllName(pathName);
                        if (tempFdi != null)
                        {
                            vData = tempFdi.vData;

                            LoaderBytesVO loader = AssetMgr.LoadWeb(tempFdi.bundleName, vData, typeof(AssetBundle), LoadProtosCom);
                            if (loader != null)
                            {
                                GameFGUI<LoadingWin>.instance.ShowUI("正在加载协议数据。。。", loader);
                            }
                        }
                    }
                    else
                    {
                        LoadDataPath(pathName, pathName, typeof(AssetBundle), LoadProtosCom);
                    }
                }
            }
            else
            {
                InitComfun();
            }
        }

        /// <summary>
        /// Set by LoadLuaCom. GetWWWLua needs it to be non-null.
        /// </summary>
        static AssetBundle LuaTempAssetBundle = null;

        static void LoadLuaCom(LoaderBytesVO loader)
        {
            Debug.Log("load luatemp end!");
            LuaTempAssetBundle = loader.data as AssetBundle;
            LoadProtos();
        }

        /// <summary>
        /// Looks up "Assets/LuaTemp/&lt;luaPath&gt;.bytes" in the script bundle, so it only works
        /// after LoadLuaCom has stored that bundle.
        /// </summary>
        public static TextAsset GetWWWLua(string luaPath)
        {
            TextAsset data = LuaTempAssetBundle.LoadAsset<TextAsset>("Assets/LuaTemp/" + luaPath + ".bytes") ;
            return data;
        }

        static AssetBundle ProtosAssetBundle = null;

        /// <summary>
        /// Final step of the chain: it stores the protocol bundle and hands control back through
        /// the Init callback.
        /// </summary>
        static void LoadProtosCom(LoaderBytesVO loader)
        {
            Debug.Log("load Protos end!");
            ProtosAssetBundle = loader.data as AssetBundle;
            InitComfun();
        }

        /// <summary>
        /// Debug builds, or runs where the bundle never loaded, read Resources/&lt;protoPath&gt;.
        /// Otherwise the asset comes from the bundle under Assets/Resources. A missing asset leaves
        /// data null before .bytes is read.
        /// </summary>
        public static byte[] GetWWWProto(string protoPath)
        {
            TextAsset data;
            if (ProtosAssetBundle == null || AppConst.DebugMode)
            {
                data = Resources.Load(protoPath, typeof(TextAsset)) as TextAsset;
            }
            else
            {
                data = ProtosAssetBundle.LoadAsset<TextAsset>("Assets/Resources/" + protoPath + ".bytes");
            }

            return data.bytes;
        }

        /// <summary>
        /// Converts backslashes to forward slashes. Null or empty input returns "".
        /// </summary>
        public static string FormatPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            return path.Replace('\\', '/').Replace('/', '/');
        }

        /// <summary>
        /// Loads a sprite from the web URL and passes the UI object as the loader target, which
        /// LoadSpriteCom reads back.
        /// </summary>
        public static void LoadAndSetSprite(string path, object sprite)
        {
            Load(path, typeof(Sprite), LoadSpriteCom, sprite);
        }

        /// <summary>
        /// Applies the loaded sprite to its target. A uGUI Image gets it as overrideSprite, while a
        /// FairyGUI GLoader or GImage gets the sprite's texture wrapped in an NTexture. Other
        /// targets and non-sprite data are only logged or ignored.
        /// </summary>
        static void LoadSpriteCom(LoaderBytesVO loaderBytesVO)
        {

            if (loaderBytesVO.target != null && loaderBytesVO.data != null)
            {
                if (loaderBytesVO.target is Image)
                {
                    if (loaderBytesVO.data is Sprite)
                    {
                        try
                        {
                            (loaderBytesVO.target as Image).overrideSprite = (Sprite)loaderBytesVO.data;
                        }
                        catch (Exception err)
                        {     
                            Debug.LogError(err + "_" + loaderBytesVO.resName);
                        }
                    }
                    else
                    {
                        Debug.LogError(loaderBytesVO.resName + "_不是Sprite类型_" + loaderBytesVO.data);
                    }
                }
                else if (loaderBytesVO.target is FairyGUI.GObject)
                {
                    if (loaderBytesVO.data is Sprite)
                    {
                        try
                        {
                            if (loaderBytesVO.target is FairyGUI.GLoader)
                            {
                                (loaderBytesVO.target as FairyGUI.GLoader).texture = new FairyGUI.NTexture(((Sprite)loaderBytesVO.data).texture);
                            }
                            else if (loaderBytesVO.target is FairyGUI.GImage)
                            {
                                (loaderBytesVO.target as FairyGUI.GImage).texture = new FairyGUI.NTexture(((Sprite)loaderBytesVO.data).texture);
                            }
                        }
                        catch (Exception err)
                        {
                            Debug.LogError(err + "_" + loaderBytesVO.resName);
                        }

                    }
                    else
                    {
                        Debug.LogError(loaderBytesVO.resName + "_不是Sprite类型_" + loaderBytesVO.data);
                    }
                }
            }
        }


        /// <summary>
        /// ModelDic caches finished model loaders by resName. modelComFunDic holds the callbacks
        /// waiting on a load in progress.
        /// </summary>
        static Dictionary<string, LoaderBytesVO> ModelDic = new Dictionary<string, LoaderBytesVO>();
        static Dictionary<string, List<Action<LoaderBytesVO>>> modelComFunDic = new Dictionary<string, List<Action<LoaderBytesVO>>>();

        /// <summary>
        /// Removes duplicate model loads. A cached model calls back at once, and a load in progress
        /// just queues the callback. Only the first request starts Load.
        /// </summary>
        public static void LoadModel(string path, Action<LoaderBytesVO> callback = null)
        {

            LoaderBytesVO loaderBytesVO = null;
            string newPath = path;
            if (ModelDic.ContainsKey(newPath))
            {
                loaderBytesVO = ModelDic[newPath];
                if (callback != null)
                {
                    callback(loaderBytesVO);
                }
                return;
            }

            if (modelComFunDic.ContainsKey(newPath))
            {
                List<Action<LoaderBytesVO>> comList = modelComFunDic[newPath];
                if (callback != null)
                {
                    comList.Add(callback);
                }
                return;
            }
            List<Action<LoaderBytesVO>> funList = new List<Action<LoaderBytesVO>>();
            // The pending list is registered before Load starts, so later calls for the same path
            // join it instead of starting a second load.
            modelComFunDic[newPath] = funList;
            if (callback != null)
            {
                funList.Add(callback);
            }
            Load(path, typeof(GameObject), LoadModelCom);
        }

        /// <summary>
        /// Caches the loader, runs every queued callback in order, then removes the pending entry.
        /// It finds that entry only when resName equals the path given to LoadModel.
        /// </summary>
        static void LoadModelCom(LoaderBytesVO loaderBytesVO)
        {
            string resName = loaderBytesVO.resName;
            ModelDic[resName] = loaderBytesVO;
            List<Action<LoaderBytesVO>> funList = modelComFunDic[resName];
            for (int i = 0; i < funList.Count; i++)
            {
                funList[i](loaderBytesVO);
            }
            modelComFunDic.Remove(resName);
        }

        /// <summary>
        /// Only drops cached loaders. Pending loads and their callbacks are untouched.
        /// </summary>
        public static void ClearModel()
        {
            ModelDic.Clear();
        }

        /// <summary>
        /// Loader cache keyed by pathName or resName. Entries are added through AddResLoad and
        /// removed, with disposal, by RemoveLoad.
        /// </summary>
        private static HashMap<string, LoaderBytesVO> AllResMap = new HashMap<string, LoaderBytesVO>();
        /// <summary>
        /// Keys registered elsewhere. OnDownloadCompleted sets a key to true when a downloaded path
        /// contains it.
        /// </summary>
        public static HashMap<string, bool> zipTypeRes = new HashMap<string, bool>();

        public static LoaderBytesVO DownloadRes(string url, string file, Action<LoaderBytesVO> callback = null)
        {
            return LoaderBytesVO.DownLoad(url, file, callback);
        }

        //加载同目下文件
        public static LoaderBytesVO LoadWWWPath(string newPasth, string pathName, Type type, Action<LoaderBytesVO> callback = null, object target = null, Action<LoaderBytesVO> errorFun = null)
        {
            LoaderBytesVO loaderBytesVO = null;
            if (AllResMap.ContainsKey(pathName))
            {
                loaderBytesVO = AllResMap.Get(pathName);
                if (callback != null)
                {
                    callback(loaderBytesVO);
                }
                return loaderBytesVO;
            }
            loaderBytesVO = LoaderBytesVO.Load(newPasth, pathName, type, delegate (LoaderBytesVO loaderBytesVO2)
            {
                loaderBytesVO = AllResMap.Get(pathName);
                if (loaderBytesVO == null)
                {
                    loaderBytesVO2.resName = pathName;
                    loaderBytesVO = loaderBytesVO2;
                    AddResLoad(loaderBytesVO);
                }
                if (callback != null)
                {
                    callback(loaderBytesVO);
                }
            }, target, errorFun);
            return loaderBytesVO;
        }

        //本地路径下的文件
        public static LoaderBytesVO LoadDataPath(string urlName, string pathName, Type type, Action<LoaderBytesVO> callback = null, object target = null)
        {
            string newPasth = "";
            string pathDown2 = Util.DataPath;
            if (AppConst.isHH)
            {
                pathDown2 = GetWWWStreamingAssetsPath();
                newPasth = pathDown2 + urlName;
            } else
            {
                newPasth = pathDown2 + urlName;
                if (!File.Exists(newPasth))
                {
                    Debug.Log("本地找不到文件==" + newPasth);
                    return null;
                }
            }
            Debug.Log("LoadDataPath==" + newPasth);
            LoaderBytesVO loaderBytesVO = null;
            if (typeof(AssetBundle) == type || typeof(GameObject) == type || typeof(UnityEngine.SceneManagement.Scene) == type)
            {
                if (AllResMap.ContainsKey(pathName))
                {
                    loaderBytesVO = AllResMap.Get(pathName);
                }
                else
                {
                    // The loader is always created with typeof(object). The requested type only
                    // decides how data is filled below.
                    loaderBytesVO = new LoaderBytesVO(newPasth, pathName, typeof(object), callback, target);

                    AssetBundle assetBundle = AssetBundle.LoadFromFile(newPasth);
                    if (null == assetBundle)
                    {
                        Debug.Log("AssetBundle资源为null" + newPasth);
                        return null;
                    }
                    loaderBytesVO.asset = assetBundle;

                    if (typeof(AssetBundle) == type)
                    {
                        loaderBytesVO.data = assetBundle;
                    }
                    else if (typeof(UnityEngine.SceneManagement.Scene) == type)
                    {
                        loaderBytesVO.data = assetBundle;
                    }
                    else
                    {
                        // For a prefab, all assets are loaded and data keeps the last one whose
                        // runtime type equals the request exactly. Subclasses do not match, and
                        // with no match data stays unset. Scene bundles go back as the bundle
                        // itself.
                        if (!assetBundle.isStreamedSceneAssetBundle)
                        {
                            UnityEngine.Object[] objs;
                            objs = assetBundle.LoadAllAssets();
                            if (objs == null || objs.Length == 0)
                            {
                                Debug.Log(newPasth + "资源出错");
                            }
                            else
                            {
                                if (type != null)
                                {
                                    object tempObj = null;
                                    for (int i = 0; i < objs.Length; i++)
                                    {
                                        tempObj = objs[i];
                                        if (tempObj.GetType() == type)
                                        {
                                            loaderBytesVO.data = tempObj;
                                        }
                                    }
                                }
                            }
                        } else
                        {
                            loaderBytesVO.data = assetBundle;
                        }
                    }

                    loaderBytesVO.resName = pathName;
                    AddResLoad(loaderBytesVO);
                }
            }
            else
            {
                // Raw byte loads are not cached, so each call reads the file again.
                loaderBytesVO = new LoaderBytesVO(newPasth, pathName, typeof(object), callback, target);
                byte[] bytes = File.ReadAllBytes(newPasth);
                loaderBytesVO.data = bytes;
                if (bytes == null)
                {
                    Debug.Log("byte资源为null" + newPasth);
                    return null;
                }
            }
            if (callback != null)
            {
                callback(loaderBytesVO);
            }
            return loaderBytesVO;
        }

        /// <summary>
        /// The callback receives the resource URL, not the loader. Callers fetch the loaded data
        /// through GetRes.
        /// </summary>
        public static void LoadRes(string resUrl, Action<string> callback, Type type = null)
        {
            if (AllResMap.ContainsKey(resUrl))
            {
                if (callback != null)
                {
                    callback(resUrl);
                }
                return;
            }

            LoaderRes loadResMap = new LoaderRes(callback);
            LoadAssetBundle(resUrl, loadResMap.LoadCom, type);
        }
        public static LoaderBytesVO GetRes(string resUrl)
        {
            return AllResMap.Get(resUrl);
        }

        public static void AddResLoad(LoaderBytesVO loaderBytesVO)
        {
            AllResMap.Put(loaderBytesVO.resName, loaderBytesVO);
        }
        /// <summary>
        /// Disposes the loader after removing it. Later GetRes calls for that path return whatever
        /// HashMap.Get gives for a missing key.
        /// </summary>
        public static void RemoveLoad(string pathName)
        {
            if (AllResMap.ContainsKey(pathName))
            {
                LoaderBytesVO loaderBytesVO = AllResMap.Get(pathName);
                AllResMap.Remove(pathName);
                loaderBytesVO.Dispose();
            }
        }


        /// <summary>
        /// Builds the web URL with no version query. The cache is not consulted.
        /// </summary>
        public static LoaderBytesVO Load(string pathName, Type type, Action<LoaderBytesVO> callback = null, object target = null)
        {
            return LoaderBytesVO.Load(AppConst.WebUrl + pathName, pathName, type, callback, target);
        }

        /// <summary>
        /// Appends ?v=&lt;v&gt; unless v is empty. isHH reads from streaming assets. In dynamic
        /// mode with local files enabled, an up-to-date local copy is loaded synchronously from the
        /// data path, without passing on target or errorFun.
        /// </summary>
        public static LoaderBytesVO LoadWeb(string pathName,string v, Type type, Action<LoaderBytesVO> callback = null, object target = null, Action<LoaderBytesVO> errorFun = null)
        {
            string newPasth = "";
            if (v == "")
            {
                newPasth = AppConst.WebUrl + pathName;
            }
            else
            {
                newPasth = AppConst.WebUrl + pathName + "?v=" + v;
            }
            if (AppConst.isHH)
            {
                newPasth = GetWWWStreamingAssetsPath() +pathName;
                Debug.Log("newPasth===" + newPasth);
                return LoaderBytesVO.Load(newPasth, pathName, type, callback, target, errorFun);
            }
            else {
                if (AppConst.DynamicUpdate && AppConst.isLoadFile && CheckMd5File(pathName, v))
                {
                    //load local
                    return AssetMgr.LoadDataPath(pathName, pathName, type, callback);
                } else
                {
                    return LoaderBytesVO.Load(newPasth, pathName, type, callback, target, errorFun);
                }
            }
        }

        /// <summary>
        /// Treats v as the expected MD5. It returns true only when the local copy exists and
        /// matches, and it deletes a mismatched copy. It downloads nothing, but it creates the
        /// target directory as a side effect.
        /// </summary>
        public static bool CheckMd5File(string pathName, string v)
        {
            string url = AppConst.WebUrl;
            string localfile = (Util.DataPath + pathName).Trim();
            if (!IsUnderFolder(Util.DataPath, localfile))
            {
                Debug.LogError("文件路径不在数据目录内==" + pathName);
                return false;
            }
            string path = Path.GetDirectoryName(localfile);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string fileUrl = url + pathName;
            bool canUpdate = !File.Exists(localfile);

            if (!canUpdate)
            {
                string remoteMd5 = v.Trim();
                string localMd5 = Util.md5file(localfile);
                canUpdate = !remoteMd5.Equals(localMd5);
                if (canUpdate) File.Delete(localfile);
            }
            if (canUpdate)
            {
                Debug.Log("要下载的==" + localfile);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves a logical path to a bundle. Non-update builds read from Resources
        /// synchronously. Otherwise the files.txt entry decides among the streaming assets (isHH),
        /// a versioned web URL, and the local data path.
        /// </summary>
        public static LoaderBytesVO LoadAssetBundle(string pathName, Action<LoaderBytesVO> callback = null, Type resType = null, object target = null)
        {
            if (!AppConst.UpdateMode)
            {
                LoaderBytesVO loaderBytesVO = new LoaderBytesVO(AppConst.WebUrl + pathName, pathName, typeof(object), callback, target);
                if (resType != null)
                {
                    loaderBytesVO.data = Resources.Load(pathName, resType);
                }
                else
                {
                    loaderBytesVO.data = Resources.Load(pathName);
                }

                if (callback != null)
                {
                    callback(loaderBytesVO);
                }
                return loaderBytesVO;
            }

            FileVdataInfo fileInfo = GetFileBundleInfo(pathName);
            if (fileInfo == null)
            {
                Debug.LogError("找不到AssetBundle: " + pathName);
                return null;
            }
            if (resType == null) resType = typeof(AssetBundle);
            if (AppConst.isHH)
            {
                return AssetMgr.LoadDataPath(fileInfo.bundleName, pathName, resType, callback, target);
            }

            string pathDown2 = "";
            string v = fileInfo.vData;
            pathDown2 = AppConst.WebUrl;
            string path = pathDown2 + fileInfo.bundleName + "?v=" + v;
            // Web builds, and dynamic builds without local copies, always go to the network
            // through the cached LoadWWWPath.
            if (AppConst.isWeb || (AppConst.DynamicUpdate && !AppConst.isLoadFile))
            {
                return AssetMgr.LoadWWWPath(path, pathName, resType, callback, target);
            }

            // In dynamic mode a missing or stale local copy goes to the network. A matching copy
            // falls through to the local load below.
            if (AppConst.DynamicUpdate && !CheckMd5File(fileInfo.bundleName, v))
            {
                return AssetMgr.LoadWWWPath(path, pathName, resType, callback, target);
            }

            // Reached in non-dynamic update builds, where the coroutine has already downloaded the
            // files into the data path.
            return AssetMgr.LoadDataPath(fileInfo.bundleName, pathName, resType, callback, target);
        }

        /// <summary>
        /// Only one scene request is tracked. A second LoadScene before the first completes
        /// replaces both the name and the callback.
        /// </summary>
        static string loadSceneName = "";
        static Action<string> loadSceneCallback = null;
        public static void LoadScene(string sceneName, string mapName = null, Action<string> callback = null)
        {
            loadSceneName = sceneName;
            loadSceneCallback = callback;
            AssetMgr.LoadAssetBundle("Scenes/" + sceneName, LoadSceneCom, typeof(UnityEngine.SceneManagement.Scene));
        }

        /// <summary>
        /// Only reports the requested scene name to the callback. Opening the scene from the loaded
        /// bundle is left to that callback.
        /// </summary>
        static void LoadSceneCom(LoaderBytesVO obj)
        {
            if (loadSceneCallback != null)
            {
                loadSceneCallback(loadSceneName);
            }

        }

        /// <summary>
        /// Skips headSize leading bytes before decoding. Example: 10 bytes with headSize 4 decode
        /// the last 6 bytes. A headSize larger than the array makes the new length negative, and
        /// the allocation throws.
        /// </summary>
        public static string GetByteToUtfString(byte[] bytes, int headSize = 0)
        {

            byte[] newbytes = bytes;
            if (headSize > 0)
            {
                newbytes = new byte[bytes.Length - headSize];
                Array.Copy(bytes, headSize, newbytes, 0, newbytes.Length);
            }

            return Encoding.UTF8.GetString(newbytes);
        }
    }
}
