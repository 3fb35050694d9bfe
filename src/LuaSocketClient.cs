/*
 * Game-side wrapper over SocketClient that frames outgoing messages and dispatches incoming ones
 * by command id. Frames queued by the receive thread are handed over only when Update runs,
 * passing through onSocketData to the handler registered for that id. A one-second FairyGUI timer,
 * added in the constructor and removed in OnDestroy, watches for silence on a live connection and
 * runs a 15-second reconnection window behind a modal wait. OnConnectRs opens or clears that
 * window from connection results.
 */
using UnityEngine;
using System.Collections;
using System.Net.Sockets;
using System;
using System.Linq;
using System.Timers;
using System.Text;
using System.Collections.Generic;
using YLWebSocket;

public class LuaSocketClient
{

    public string hostIp = "127.0.0.1";
    public int hostPort = 10000;
    public string Duang = "<";

    private SocketClient socketClient;
    /// <summary>
    /// Static, so handlers are shared by every instance; there is one handler per command id, and a
    /// later AddEventListener for the same id replaces the earlier one.
    /// </summary>
    private static Hashtable m_FuncMap = new Hashtable();
    private bool isCount = false;
    private int heartTimer = 10;
    private int GetDataTimer;
    /// <summary>
    /// Zero when not reconnecting; otherwise the second-resolution timestamp at which reconnection
    /// began.
    /// </summary>
    private int reCount = 0; //重连时间
    private bool isSendTimer = false;
    private short msgIndex = 0; //消息索引值

    public LuaSocketClient()
    {
        socketClient = SocketClient.GetSocket();
        FairyGUI.Timers.inst.Add(1f, -1, TimerUpdate);
    }

    void onSocketData(ProtobufMsg msg)
    {
        GetDataTimer = TimeHelp.GetTimeStampSecond();
        isSendTimer = false;
        (m_FuncMap[msg.cmdId] as System.Action<ProtobufMsg>)?.Invoke(msg);
    }

    //连接socket
    public void ConnectServer()
    {
        socketClient.Connect(hostIp, hostPort, OnConnectRs, (index, cmdId, data) => onSocketData(new ProtobufMsg(index, cmdId, data)));
    }


    //socket 连接返回
    void OnConnectRs(string cType)
    {
        Debug.Log("连接返回" + cType);
        // Each result is handled 0.2 s later on the FairyGUI timer. A successful connect clears
        // the reconnection window and restarts message indices at 1. Timeouts and failures open
        // the window, and "error_" codes open it only while isCount is set, that is after a
        // successful connect and before Close.
        FairyGUI.Timers.inst.Add(0.2f, 1, delegate (object param) {
            if (cType == "onConnect")
            {
                GetDataTimer = TimeHelp.GetTimeStampSecond();
                reCount = 0;
                msgIndex = 1;
                isCount = true;
                Debug.Log("连接socket成功");
                EventMgr.DispatchEvent(cType, null);
            }
            else if (cType == "onTimerOut")
            {
                SetReconnectionTimer();
            }
            else if (cType == "onConnectFailure")
            {
                SetReconnectionTimer();
            }
            else if (cType == "onClose")
            {

            }
            else if (cType.IndexOf("error_") >= 0)
            {
                if (isCount)
                {
                    SetReconnectionTimer();
                }
            }
        });
           
    }


    void OnDataRs(byte[] data)
    {
        GetDataTimer = TimeHelp.GetTimeStampSecond();
        isSendTimer = false;

        if (data.Length < 8)
        {
            return;
        }
        readPacket(data);
    }

    private void readPacket(byte[] data)
    {
    }

    public bool IsOpen()
    {
        return socketClient.IsOpen();
    }

    public void SendMsg(int cmd, object msg, bool showWait = false)
    {
    }


    public void SendData(int cmd,byte[] data, bool showWait = false)
    {
        // Frames the message as a 2-byte index, 4-byte command and 4-byte length followed by the
        // body, each in the byte order BitConverter uses on this machine; a 3-byte body becomes a
        // 13-byte frame. The index is incremented first, so the first message after a connect
        // carries 2.
        msgIndex++;
        int len = data.Length;
        byte[] indexBytes = BitConverter.GetBytes(msgIndex);
        byte[] cmdBytes = BitConverter.GetBytes(cmd);
        byte[] lenBytes = BitConverter.GetBytes(len);
        indexBytes = indexBytes.Concat(cmdBytes).ToArray();
        indexBytes = indexBytes.Concat(lenBytes).ToArray();
        indexBytes = indexBytes.Concat(data).ToArray(); ;
        byte[] datas = indexBytes;
        socketClient.SendData(datas);
    }

    public void OnDestroy()
    {
        Close();
        FairyGUI.Timers.inst.Remove(TimerUpdate);
    }

    public void Update()
    {
        if (socketClient == null) {
            return;
        }
        // Must be called regularly, for example every frame: each call hands at most
        // SocketClient.exeIndex queued messages, 2 by default, to onSocketData.
        socketClient.ExtendsRecvFun();
    }

    /// <summary>
    /// Registered in the constructor with a 1-second interval; removed in OnDestroy.
    /// </summary>
    void TimerUpdate(object obj) {
        if (socketClient == null) {
            return;
        }
        int timer = TimeHelp.GetTimeStampSecond();
        // Outside reconnection the silence check runs. During reconnection, a reconnect is
        // attempted on ticks where the elapsed seconds are 0, 5 or 10; at 15 or more the attempt
        // is given up, reconnectionError is raised and the window closes.
        if (reCount == 0)
        {
            if (isCount)
            {
                int offset = timer - GetDataTimer;
                // Example: last data at 100; at 111 the 11-second gap exceeds heartTimer, so
                // GetDataTimer becomes 111 and a heartbeat is pending. If nothing arrives by 122,
                // the connection is closed and reconnection starts.
                if (isSendTimer && offset > heartTimer)
                {
                    Close();
                    SetReconnectionTimer();
                    isSendTimer = false;
                    return;
                }
                else if (!isSendTimer && offset > heartTimer)
                {
                    GetDataTimer = timer;
                    isSendTimer = true;
                    SendHeartREQ();
                }
            }
            
           
            
        }
        else 
        {
            //通知链接超时关闭
            if (timer - reCount >= 15)
            {
                //重连
                reconnectionError();
                reCount = 0;
                UIMgr.CloseModalWait();
            }
            else if((timer - reCount)%5 == 0){
                //每隔5秒进行连接一次
                reconnection();
            }
        }
    }

    /// 发送心跳包
    void SendHeartREQ()
    {
        return;
    }
    #region 断线重连
    public void SetReconnectionTimer()
    {
        // Keeps the first start time, so repeated failures do not extend the 15-second window.
        if (reCount == 0)
        {
            reCount = TimeHelp.GetTimeStampSecond();
        }
        UIMgr.ShowModalWait("连接服务器……");
       
    }

    private void reconnection()
    {
        DebugKit.Log("重连");
        if (socketClient == null)
        {
            return;
        }
        socketClient.Reconnection();
    }
    //重连错误
    private void reconnectionError()
    {
        
        DebugKit.Log("重连出错");
        UIMgr.CloseModalWait();
        EventMgr.DispatchEvent("reconnectionError", null);
    }
    #endregion

    public void Close()
    {
        isCount = false;
        DebugKit.Log("close()");
        if (socketClient != null)
        {
            socketClient.Close();
        }
    }

    public void AddEventListener(int nMsgId, System.Action<ProtobufMsg> func)
    {
        m_FuncMap[nMsgId] = func;
    }

    public void RemoveEventListener(int nMsgId, System.Action<ProtobufMsg> func = null)
    {
        // The func argument is not compared; whatever handler is stored for the id is removed.
        if (m_FuncMap.ContainsKey(nMsgId))
        {
            m_FuncMap.Remove(nMsgId);
        }
    }
}
