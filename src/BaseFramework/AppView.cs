/*
 * Boots the app and bridges Unity lifecycle events into a Lua script. Awake registers for two
 * framework messages. Start resets state, stores the instance in a static field, initializes
 * networking and calls AssetMgr.Init, whose completion callback AssetInitCom hooks error logging
 * and then calls InitLua. InitLua decrypts and runs the entry script in its own table, then takes
 * lifecycle functions out of that table. Update, focus, pause, quit and destroy forward to those
 * delegates when they are set, and the static methods and the log handler reach Lua through the
 * shared onMessage delegate.
 */
using FairyGUI;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using XLua;
using XLua.LuaDLL;

namespace BaseFramework { 
    public class AppView: View
    {
        public string message;
        public string messageId;
        private LuaEnv luaEnv;
        /// <summary>
        /// Per-script Lua environment that holds 'self' and the entry script's functions; reads
        /// fall back to globals through its metatable.
        /// </summary>
        private LuaTable scriptEnv;
        private List<string> MessageList
        {
            get
            {
                return new List<string> { "ResourcesLoaded", "PlatformMessage" };
            }
        }
        /// <summary>
        /// Set from the script's onMessage. Exceptions, SDK messages and resource-update completion
        /// all reach Lua through it, and nothing is delivered until InitLua has run.
        /// </summary>
        private System.Action<string,string> luaOnMessage;
        private System.Action luaStart;
        private System.Action luaUpdate;
        private System.Action luaOnDestroy;
        private System.Action<bool> luaOnApplicationFocus;
        private System.Action<bool> luaOnApplicationPause;
        private System.Action luaOnApplicationQuit;

        /// <summary>
        /// Set in Start so the static entry points can reach the live instance; it is null before
        /// Start.
        /// </summary>
        private static AppView appView;
        public bool isInit = false;
        /// <summary>
        /// MessageList builds a fresh two-name list on each access; OnMessage handles those same
        /// names.
        /// </summary>
        public void Awake()
        {
            RemoveMessage(this, MessageList);
            RegisterMessage(this, MessageList);
        }

        // Use this for initialization
        void Start()
        {
            // Reset so that the next InitLua registers rapidjson, lpeg and protobuf into the new
            // LuaEnv it creates.
            AppConst.isThirdLuaLoad = false;
            luaStart = null;
            luaUpdate = null;
            luaOnDestroy = null;
            luaOnApplicationFocus = null;
            luaOnApplicationPause = null;
            luaOnApplicationQuit = null;
            appView = this;
            isInit = false;
            NetClientMgr.init();
            // AssetInitCom runs when asset setup completes, so Lua is not started before then.
            AssetMgr.Init(this, AssetInitCom);
        }
       private void AssetInitCom() {
            ShowLogoWin.instance.Dispose();
            isInit = true;
            if (AppConst.IsExceptionLog) {
                // Handler forwards only errors, exceptions and asserts; it is removed again in
                // OnApplicationQuit.
                Application.logMessageReceived += Handler;
            }
            InitLua();
        }
        public static void OnExceptionFun(string msg) {
            if (appView != null) {
                if (appView.luaOnMessage != null) {
                    appView.luaOnMessage("Exception", msg);
                }
            }
        }
        public static void OnResAllUpdateCom() {
            if (appView != null) {
                if (appView.luaOnMessage != null) {
                    appView.luaOnMessage("OnResAllUpdateComMsg", "ok");
                }
            }
        }
        /// <summary>
        /// Example: type Error, logString "x" and stackTrace "s" give
        /// "logtype_Error|logString_x|stackTraces", which is sent to Lua as an "Exception" message.
        /// </summary>
        private void Handler(string logString, string stackTrace, LogType type) {
            switch (type)
            {
                case LogType.Exception:
                case LogType.Error:
                case LogType.Assert:
                    {
                        string str = "logtype_" + type + "|logString_" + logString + "|stackTrace" + stackTrace;
                        if (luaOnMessage != null)
                        {
                            luaOnMessage("Exception", str);
                        }
                        break;
                    }
                default:
                    break;
            }
        }
        // Update is called once per frame
        void Update()
        {
            if (luaUpdate != null)
            {
                luaUpdate();
            }
        }

        void OnApplicationFocus(bool hasFocusus)
        {
            if (luaOnApplicationFocus != null)
            {
                luaOnApplicationFocus(hasFocusus);
            }
        }

        void OnApplicationPause(bool isPaused)
        {
            if (luaOnApplicationPause != null)
            {
                luaOnApplicationPause(isPaused);
            }
        }

        void OnApplicationQuit()
        {
            if (luaOnApplicationQuit != null)
            {
                luaOnApplicationQuit();
            }
            if (AppConst.IsExceptionLog) {
                Application.logMessageReceived -= Handler;
            }
        }
        void OnDestroy()
        {
            if (luaOnDestroy != null)
            {
                luaOnDestroy();
            }
        }

        public void InitLua()
        {
            Debug.Log("LuaEnvinit");
            // Each call creates a new LuaEnv; the loader, built-ins and script table below all
            // belong to it.
            luaEnv = new LuaEnv();  //初始化Lua环境
            Debug.Log("LuaEnvinitcom");
            // 新增加载方式
            luaEnv.AddLoader(InterceptorLoader);
            Debug.Log("NewTable");
            scriptEnv = luaEnv.NewTable();  //创建一个Lua Table
            //为每个脚本设置一个独立的环境，可一定程度上防止脚本间全局变量、函数冲突
           
            LuaTable meta = luaEnv.NewTable();
            // __index points at the global table so the script can still read globals such as
            // require, while its own assignments land in scriptEnv.
            meta.Set("__index", luaEnv.Global);
            scriptEnv.SetMetaTable(meta);
            // Releases only the C# handle; the metatable stays attached on the Lua side.
            meta.Dispose();

            scriptEnv.Set("self", this);

            if (!AppConst.isThirdLuaLoad)
            {
                // Registered before DoString so that require of these names inside the entry
                // script resolves; protobuf is skipped on WebGL.
                luaEnv.AddBuildin("rapidjson", Lua.LoadRapidJson);
                luaEnv.AddBuildin("lpeg", Lua.LoadLpeg);
                if (Application.platform != RuntimePlatform.WebGLPlayer)
                {
                    luaEnv.AddBuildin("protobuf", Lua.LoadLuaProfobuf);
                }
                AppConst.isThirdLuaLoad = true;
            }


            string luastr = null;
            // The entry script path comes from AppConst.LuaFilePath; its bytes are decrypted with
            // AESEncryption.AesDecrypt and read as UTF-8.
            byte[] bytes = AESEncryption.AesDecrypt(GetLuaFileBytes(AppConst.LuaFilePath));
            luastr = System.Text.Encoding.UTF8.GetString(bytes);
            Debug.Log("luasrc");
            if (luastr == null) {
                return;
            }
            // Runs the script with scriptEnv as its environment, so its top-level functions become
            // fields of scriptEnv that the Get calls below read.
            luaEnv.DoString(luastr, "LuaBehaviour", scriptEnv);

            // Any function the script does not define leaves its delegate null, and every caller
            // checks for null first. awake runs once, after all delegates are bound.
            System.Action awake = scriptEnv.Get<System.Action>("awake");
            scriptEnv.Get("start", out luaStart);
            scriptEnv.Get("update", out luaUpdate);
            scriptEnv.Get("ondestroy", out luaOnDestroy);
            scriptEnv.Get("OnApplicationFocus", out luaOnApplicationFocus);
            scriptEnv.Get("OnApplicationPause", out luaOnApplicationPause);
            scriptEnv.Get("OnApplicationQuit", out luaOnApplicationQuit);
            scriptEnv.Get("onMessage", out luaOnMessage);
            
            if (awake != null)
            {
                awake();
            }
            Debug.Log("启动lua");
        }
        private string GetLuaFileText(string path)
        {
            string pathFile = UnityEngine.Application.dataPath + "/Lua/" + path;
            return File.ReadAllText(pathFile);
        }
        /// <summary>
        /// In UpdateMode the bytes come from AssetMgr.GetWWWLua. Otherwise they are read from
        /// streaming assets: path "main" gives &lt;streamingAssetsPath&gt;/Lua/main.bytes, and the
        /// method loops until the WWW read completes.
        /// </summary>
        private byte[] GetLuaFileBytes(string path)
        {
            string pathFile = UnityEngine.Application.streamingAssetsPath + "/Lua/" + path;

            if (AppConst.UpdateMode)
            {
                return AssetMgr.GetWWWLua(path).bytes;
            }
            else
            {
                WWW www = new WWW(pathFile + ".bytes");
                while (!www.isDone) ;
                return www.bytes;
            }
        }
        public AssetBundle LuaLoadAssetBundle(string bundle, bool isLoadAsFairyGUI = false)
        {
            AssetBundle ab = AppFacade.Instance.GetManager<ResourceManager>("ResourceManager").LoadAssetBundle(bundle);
            if (isLoadAsFairyGUI)
            {
                UIPackage.AddPackage(ab);
            }
            return ab;
        }
        /// <summary>
        /// Unlike LuaLoadAssetBundle, always registers the loaded bundle as a FairyGUI package.
        /// </summary>
        public AssetBundle LuaLoadFairyBundle(string bundle, bool unloadBundleAfterLoaded = true)
        {
            AssetBundle ab = AppFacade.Instance.GetManager<ResourceManager>("ResourceManager").LoadAssetBundle(bundle);
            UIPackage.AddPackage(ab);
            return ab;
        }
        /// <summary>
        /// Forwards a string to Lua as "SdkMessage", replacing null with an empty string.
        /// </summary>
        void messgae(string str) {
            
            if (str == null) {
                str = "";
            }

            if (luaOnMessage != null)
            {
                luaOnMessage("SdkMessage", str);
            }
        }
        /// <summary>
        /// Only "ResourcesLoaded" leads to work; "PlatformMessage" is accepted and ignored, and the
        /// body is not read.
        /// </summary>
        public override void OnMessage(IMessage message)
        {
            string name = message.Name;
            object body = message.Body;

            switch (name)
            {
                case "ResourcesLoaded":
                    LoadResourcesSuccess();
                    break;
                case "PlatformMessage":
                    break;
            }
        }
      
        private void LoadResourcesSuccess()
        {
            Debug.Log("加载完成,进入Lua生命周期");
            GameManager gameManager = AppFacade.Instance.GetManager<GameManager>("GameManager");
        }
        
        /// <summary>
        /// Custom xLua loader for require. Only module names containing "/" are read and decrypted
        /// like the entry script; returning null lets xLua try its other loaders.
        /// </summary>
        byte[] InterceptorLoader(ref string filename) {
            if (filename.Contains("/"))
            {
                return AESEncryption.AesDecrypt(GetLuaFileBytes(filename));
            }
            else
            {
                return null;
            }
        }
    }
}
