/*
 * A MonoBehaviour that survives scene loads and holds serverIp and serverPost fields. It publishes
 * itself as the static instance in Start, and OnConfigCom runs InitGameMgr before it sets isInit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using BaseFramework;

/// <summary>
/// 游戏入口
/// </summary>
public class GameMain : MonoBehaviour
{
    public string serverIp = "127.0.0.1";
    public int serverPost = 10000;
    static GameObject gameMainObj;
    public static GameMain instance;
    bool isInit = false;

    public bool isD = false;

    private void Awake()
    {
        DontDestroyOnLoad(transform.gameObject);
    }



    void Start()
    {
        isInit = false;
      
        // Set in Start rather than in Awake, so other scripts that read instance in their own
        // Awake can still get null.
        instance = this;
    }



    void Update()
    {

    }

    public void OnApplicationQuit()
    {
        Debug.Log("=======退出");
    }





    public void OnConfigCom()
    {
           
        InitGameMgr();
        isInit = true;
     
        
    }

    
   


    public void InitGameMgr()
    {
       
    }
}
