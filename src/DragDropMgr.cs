using UnityEngine;
using FairyGUI;
 
/// <summary>
/// 拖拽功能管理器
/// 使用了GObject上定义的拖拽接口，自己实现了一个拖拽代理。工作原理：
/// 当进入拖拽状态，会使用一个自定义的拖拽代理器，跟随鼠标。
/// 当拖拽结束时发送拖拽事件（事件类型为DROP）。事件处理函数中可以获取到拖拽数据。
/// </summary>
public class DragDropMgr
{
    GComponent _agent;
 
    private object _sourceData;
    private GObject _source;
 
    static DragDropMgr _inst;
    public static DragDropMgr inst
    {
        get
        {
            if (_inst == null)
                _inst = new DragDropMgr();
            return _inst;
        }
    }
 
    public DragDropMgr()
    {
        _agent = (GComponent)UIObjectFactory.NewObject(ObjectType.Component);
        _agent.gameObjectName = "DragDropAgent";
        _agent.SetHome(GRoot.inst);
        _agent.touchable = false; //agent can not be touched, or It will cause will a lot of troubles.
        _agent.draggable = true;
        _agent.SetSize(100, 100);
        _agent.SetPivot(0.5f, 0.5f, true);
        _agent.sortingOrder = int.MaxValue; //make sure at the top
        _agent.onDragEnd.Add(__dragEnd);
    }
    public GComponent dragAgent
    {
        get { return _agent; }
    }
    public bool dragging
    {
        get { return _agent.parent != null; }
    }
 
    /// <summary>
    /// 开始拖放动作
    /// </summary>
    /// <param name="source">拖放源，也就是从什么地方开始拖起，必选参数</param>
    /// <param name="showChild">拖放操作时跟随指针的对象，通常抓起什么就显示什么</param>
    /// <param name="sourceData">拖放源的自定义数据内容，可选</param> 
    /// <param name="touchPointID">手指ID，可选。如果不填，则为当前最后按下的手指ID。你也可以自定义触点ID，使用InputEvent.touchID。</param> 
    public void StartDrag(GObject source, GObject showChild = null, object sourceData = null, int touchPointID = -1)
    {
        // The agent having a parent is the single "drag in progress" flag; a second StartDrag
        // while dragging is ignored rather than restarted.
        if (_agent.parent != null) //already in dragging
            return;
 
        _sourceData = sourceData;
        _source = source;
        // Children left from the previous drag are disposed, so a showChild passed in is owned by
        // the agent from here on and will be destroyed at the next drag.
        for (int i = _agent.numChildren - 1; i >= 0; i--)
            _agent.RemoveChildAt(i).Dispose();
        if (showChild != null)
            _agent.AddChild(showChild);
 
        GRoot.inst.AddChild(_agent);
 
        // Place the agent under the pointer before StartDrag so the first drag frame does not jump
        // from its old position.
        _agent.xy = GRoot.inst.GlobalToLocal(Stage.inst.GetTouchPosition(touchPointID));
 
        //设置当前拖动对象，开始拖动
        _agent.StartDrag(touchPointID);
    }
 
    public void Cancel()
    {
        if (_agent.parent != null)
        {
            _agent.StopDrag();
            GRoot.inst.RemoveChild(_agent);
            _sourceData = null;
        }
    }
 
    void __dragEnd(EventContext evt)
    {
        // Cancel removes the agent first, so a drag end arriving afterwards finds no parent and
        // dispatches no drop.
        if (_agent.parent == null) //cancelled
            return;
 
        GRoot.inst.RemoveChild(_agent);
 
        // Data and source are cleared before dispatch so a handler may start a new drag without
        // the old values leaking into it.
        object sourceData = _sourceData;
        GObject source = _source;
        _sourceData = null;
        _source = null;
 
        //In the bubble chain of this event, the first GObject that has registered the Drop event will be the place where the event occurs, 
        //no matter that this component may not be the component that triggered the drag-and-drop operation.
 
        GObject obj = GRoot.inst.touchTarget;
        // Walk up from the touch target; only the nearest ancestor with an onDrop listener
        // receives the drop, and nothing receives it if none is found.
        while (obj != null)
        {
            if (obj.hasEventListeners("onDrop"))
            {
                obj.RequestFocus();
                obj.DispatchEvent("onDrop", sourceData, source);
                break;
            }
            obj = obj.parent;
        }
    }
}
