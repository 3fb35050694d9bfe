/*
 * Waiting window that BaseFGUI shows during loads; ShowUI stores a description and shows the
 * window, and OnShown writes the text into the pane.
 */
using BaseFramework;
using FairyGUI;

/// <summary>
/// UI视图
/// </summary>
public class LoadingUIWin : GameFGUI<LoadingUIWin>
{
    public LoadingUIWin()
    {
        // Without this, loading its own package would ask GameFGUI<LoadingUIWin>.instance, which
        // is itself, to show.
        this.isShowLoading = false;
        SetUIPath("waitingwin", "ModalWaitingWin");
    }

    LoaderBytesVO  loaderBytesVO;

    GProgressBar slider;
    GTextField   textLab;
    string       desText;
    
    protected override void InitUI()
    {
    }

    public void onDlFun(GButton e)
    {
    }

    protected override void OnShown()
    {
        showDes();
    }
    
    public void ShowUI(string desText,LoaderBytesVO loaderBytesVO = null)
    {
        this.desText = desText;
        this.loaderBytesVO = loaderBytesVO;
        Show();
    }
    
    protected override void OnClick(GObject b)
    {
        UnityEngine.Debug.Log(b.name);
    }
    
    public void showDes()
    {
        // On the first show the pane is not built yet; OnShown runs again after CreatePane and
        // sets the text then.
        if (ui == null)
        {
            return;
        }

        ui.text = desText;
    }

    private void Update(params object[] obj)
    {
        if (slider==null)
        {
            return;
        }

        if (loaderBytesVO==null)
        {
            return;
        }
    }
}
