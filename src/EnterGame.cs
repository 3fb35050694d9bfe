/*
 * Startup component that copies its inspector settings into AppConst and builds WebUrl with a
 * fixed "Android/" folder. It keeps the screen awake and the app running in the background, shows
 * the logo, starts AppFacade, sets FairyGUI's content scale to the design size, then initializes
 * the GameManager fetched by name. After that, each frame rescales and positions GRoot so the
 * design resolution fits the current screen.
 */
using BaseFramework;
using FairyGUI;
using UnityEngine;

public class EnterGame : MonoBehaviour
{

    [SerializeField]
    public bool DebugMode = true;
    [SerializeField]
    public string AppName = "zyqp";
    [SerializeField]
    public string AppQd = "sq";
    [SerializeField]
    public int GameWidth = 1280;
    [SerializeField]
    public int GameHeight = 720;
    [SerializeField]
    public bool UpdateMode;
    [SerializeField]
    public bool DynamicUpdate;
    [SerializeField]
    public bool isHH;
    [SerializeField]
    public bool isLoadFile;
    [SerializeField]
    public string WebUrl = "http://172.16.10.250:3000/";
    [SerializeField]
    public bool IsLocalUrl;
    [SerializeField]
    public bool IsMiniGame;
    [SerializeField]
    public string webIP = "127.0.0.1";
    [SerializeField]
    public int webPort = 20000;
    [SerializeField]
    public bool isHttps = true;
    [SerializeField]
    public bool IsExceptionLog;
    [SerializeField]
    public bool IsShowExceptionLog;
    private void Start()
    {
        AppConst.WebIP = webIP;
        AppConst.WebPort = webPort;

        AppConst.IsExceptionLog = IsExceptionLog;
        AppConst.IsShowExceptionLog = IsShowExceptionLog;
        AppConst.IsLocalUrl = IsLocalUrl;
        string os = "";
        os = "Android/";
        if (IsLocalUrl)
        {
            WebUrl = "file://" + Application.dataPath + "/" + os;
            WebUrl = WebUrl.Replace("/Assets", "");
        }
        else
        {
            // The folder is appended directly, so the inspector WebUrl has to end with a slash.
            WebUrl += os;
        }
        AppConst.IsMiniGame = IsMiniGame;
        AppConst.isLoadFile = isLoadFile;
        AppConst.isHH = isHH;
        AppConst.DebugMode = DebugMode;
        AppConst.UpdateMode = UpdateMode;
        AppConst.DynamicUpdate = DynamicUpdate;
        // This is assigned after the folder is added, so AppConst.WebUrl holds the full folder
        // URL.
        AppConst.WebUrl = WebUrl;
        AppConst.isHttps = isHttps;
        AppConst.AppName = AppName;
        AppConst.AppQd = AppQd;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.runInBackground = true;

        ShowLogoWin.instance.ShowLogo(() =>
        {
        });

        AppFacade.Instance.StartUp();
        GRoot.inst.SetContentScaleFactor(GameWidth, GameHeight, UIContentScaler.ScreenMatchMode.MatchWidthOrHeight);
        // GameManager is looked up by its string key only after StartUp.
        AppFacade.Instance.GetManager<GameManager>("GameManager").Init();
    }

    private void Update()
    {
        // Runs every frame, so rotation or window resizing is picked up without any resize event.
        OnReSize();
    }

    /// <summary>
    /// Compares the width and height scale ratios. When they are equal, or differ by less than
    /// AppConst.ReSizeW/ReSizeH, each axis is stretched separately and GRoot is pinned to the
    /// origin. Otherwise both axes use the smaller ratio and GRoot is centered. For example,
    /// 1920x1080 against 1280x720 gives 1.5 and 1.5, so it stretches at the origin. 2400x1080 gives
    /// 1.875 and 1.5, a gap of 0.375, so if ReSizeW is smaller both scales become 1.5.
    /// </summary>
    public void OnReSize()
    {
        int containerW = Screen.width;
        int containerH = Screen.height;

        float ratioW = containerW * 1.0f / GameWidth;
        float ratioH = containerH * 1.0f / GameHeight;
        bool isbestfit = true;
        if (ratioW > ratioH)
        {
            if (ratioW - ratioH < AppConst.ReSizeW)
            {
                GRoot.inst.scaleX = ratioW;
                GRoot.inst.scaleY = ratioH;
                isbestfit = false;
            }
            else
            {
                GRoot.inst.scaleX = ratioH;
                GRoot.inst.scaleY = ratioH;
            }
        }
        else if (ratioW < ratioH)
        {
            if (ratioH - ratioW < AppConst.ReSizeH)
            {
                GRoot.inst.scaleX = ratioW;
                GRoot.inst.scaleY = ratioH;
                isbestfit = false;
            }
            else
            {
                GRoot.inst.scaleX = ratioW;
                GRoot.inst.scaleY = ratioW;
            }
        }
        else
        {
            GRoot.inst.scaleX = ratioW;
            GRoot.inst.scaleY = ratioH;
            isbestfit = false;
        }
        if (!isbestfit)
        {
            if (0 != GRoot.inst.x)
            {
                GRoot.inst.x = 0;
            }
            if (0 != GRoot.inst.y)
            {
                GRoot.inst.y = 0;
            }
            return;
        }
        // The centering offset is GRoot's surplus size over the design size, halved and multiplied
        // by the scale.
        float x = (GRoot.inst.width - GameWidth) / 2 * GRoot.inst.scaleX;
        float y = (GRoot.inst.height - GameHeight) / 2 * GRoot.inst.scaleY;
        if (x != GRoot.inst.x)
        {
            GRoot.inst.x = x;
        }
        if (y != GRoot.inst.y)
        {
            GRoot.inst.y = y;
        }
    }
}
