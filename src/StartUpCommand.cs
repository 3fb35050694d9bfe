/*
 * Clears all managers on AppFacade and registers six under string keys used for GetManager
 * lookups. TimerManager is keyed "TimeManager", so lookups must use that string.
 */
using BaseFramework;

public class StartUpCommand : BaseFramework.ControllerCommand
{
    public override void Execute(IMessage message)
    {
        AppFacade.Instance.RemoveAllManager();
        AppFacade.Instance.AddManager<PanelManager>("PanelManager");
        AppFacade.Instance.AddManager<SoundManager>("SoundManager");
        AppFacade.Instance.AddManager<TimerManager>("TimeManager");
        AppFacade.Instance.AddManager<ResourceManager>("ResourceManager");
        AppFacade.Instance.AddManager<HttpManager>("HttpManager");
        AppFacade.Instance.AddManager<GameManager>("GameManager");
    }
}
