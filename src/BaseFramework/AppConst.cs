namespace BaseFramework
{
    /// <summary>
    /// Settings of the client. EnterGame copies its inspector fields here at start; the version
    /// check and the hot update change some of them later.
    /// </summary>
    public class AppConst
    {
        public static bool DebugMode = false;
        public static bool UpdateMode = false;
        public static bool DynamicUpdate = false;
        public static bool isHH = false;
        public static bool isLoadFile = false;
        public static bool isWeb = false;
        public static bool IsLocalUrl = false;
        public static bool IsMiniGame = false;
        public static bool isHttps = false;
        public static bool IsExceptionLog = false;
        public static bool IsShowExceptionLog = false;
        public static bool isThirdLuaLoad = false;

        public static string AppName = "zyqp";
        public static string AppQd = "sq";
        public static string WebUrl = "";
        public static string WebIP = "127.0.0.1";
        public static int WebPort = 20000;
        public static string DownUrl = "";
        public static string OfficialUrl = "";
        public static int loginUiType = 0;

        /// <summary>How far the screen's width and height ratios may differ before the root keeps one scale.</summary>
        public static float ReSizeW = 0.1f;
        public static float ReSizeH = 0.1f;

        public const string LuaFilePath = "main";
        public const string FguiPackPath = "UI/";
        public const string PrefabsPath = "Prefabs/";
    }
}
