/*
 * Starts the Lua game by making sure an AppView component exists on this GameObject.
 */
namespace BaseFramework
{
    public class StartView : View
    {
        void Awake()
        {
        }
        /// <summary>
        /// start资源加载完初始化
        /// </summary>
        public void Init()
        {
            EnterLuaGame();
        }

        /// <summary>
        /// 进入游戏逻辑
        /// </summary>
        public void EnterLuaGame()
        {
            var appView = this.gameObject.GetComponent<AppView>();
            if (appView == null)
            {
                appView = this.gameObject.AddComponent<AppView>();
            }
            else
            {
                // Awake is invoked by hand here because Unity runs it only once per component,
                // when it is created.
                appView.Awake();
            }
        }
    }
}
