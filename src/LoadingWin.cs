/*
 * Progress window: InitUI binds a label and two progress bars and registers UpdateTimer for every
 * frame, which copies the loader's progress into both bars while the window is showing. ShowUI
 * stores the text, loader and start value, and OnShown applies them.
 */
using BaseFramework;
using FairyGUI;

/// <summary>
/// UI视图
/// </summary>
public class LoadingWin : GameFGUI<LoadingWin>
{
    public LoadingWin()
    {
        this.isShowLoading = false;
        SetUIPath("Loading", "LoadingWindow");
    }

    LoaderBytesVO  loaderBytesVO;

    GProgressBar slider;
    GProgressBar slider2;
    GTextField   textLab;
    string       desText;
    
    private int progress;
    
    protected override void InitUI()
    {
        textLab      = ui.GetChild("load_lab_info").asTextField;
        slider       = ui.GetChild("loadprogress").asProgress;
        slider2       = ui.GetChild("loadprogressanim").asProgress;
        
        // Registered once per built pane; Dispose removes it.
        Timers.inst.AddUpdate(UpdateTimer);
    }
    
    public void ShowUI(string desText,LoaderBytesVO loaderBytesVO = null,int progress = 0)
    {
        this.desText = desText;
        this.loaderBytesVO = loaderBytesVO;
        this.progress = progress;
        
        Show();
    }

    protected override void OnShown()
    {
        showDes();
    }
    
    private void showDes()
    {
        // Null until InitUI runs, so showing before the pane exists writes nothing.
        if (textLab == null)
        {
            return;
        }

        textLab.text = desText;

        slider.value = progress;
        slider2.value = progress;
    }

    /// <summary>
    /// Overrides the base Dispose, so a call through a BaseFGUI reference removes the timer too.
    /// </summary>
    public override void Dispose()
    {
        // An unbuilt window has no timer to remove, so nothing is done.
        if (ui == null)
        {
            return;
        }
        Timers.inst.Remove(UpdateTimer);
        base.Dispose();
    }
    
    private void UpdateTimer(object obj)
    {
        if (ui == null)
        {
            return;
        }
        if (!isShowing)
        {
            return;
        }

        if (loaderBytesVO == null)
        {
            return;
        }
        
        // Progress() is scaled by 100: 0.25 gives 25.
        slider.value = loaderBytesVO.Progress()*100;
        slider2.value = loaderBytesVO.Progress()*100;
    }
}
