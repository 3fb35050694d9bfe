namespace BaseFramework
{
    public class GameManager : Manager
    {
        /// <summary>Starts the StartView on this object, which adds AppView.</summary>
        public void Init()
        {
            StartView startView = gameObject.GetComponent<StartView>();
            if (startView == null)
            {
                startView = gameObject.AddComponent<StartView>();
            }
            startView.Init();
        }
    }
}
