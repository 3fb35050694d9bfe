/*
 * Keeps one static socket connection. init takes the socket and starts a one-second repeating
 * timer. ConnectServer connects and routes each received message to the handler registered for its
 * command id, and SendData frames outgoing bytes. The timer drives a heartbeat while connected
 * and, once a reconnect window has started, retries every five seconds and gives up after fifteen.
 * reCount holds the window's start timestamp, with zero meaning no reconnect is in progress, and
 * isCount marks a live connection. Update must be called each frame to pump received data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FairyGUI;
 
using UnityEngine;
 
public class NetClientMgr
{
 
    private static SocketClient socketClient = null;
    public static string hostIp = "127.0.0.1";
    public static int hostPort = 10000;
    public static string Duang = "<";
    static int GetDataTimer = 0;
    static int reCount = 0;
    static bool isCount = false;
    /// <summary>
    /// Seconds without incoming data before a heartbeat is sent, and again before the connection is
    /// treated as dead.
    /// </summary>
    static int heartTimer = 10;
    static bool isSendTimer = false;
 
    public static void init()
    {
        // A repeated init closes the previous socket before taking a new one.
        if (socketClient != null)
        {
            OnDestroy();
        }
        socketClient = SocketClient.GetSocket();
        //设置心跳包
        Timers.inst.Add(1, -1, TimerUpdate);
    }
 
    private static void onSocketData(ProtobufMsg msg)
    {
        // Any incoming message refreshes the last-received time and clears the pending-heartbeat
        // flag, so ordinary traffic counts as proof the connection is alive.
        GetDataTimer = TimeHelp.GetTimeStampSecond();
        isSendTimer = false;
        (m_FuncMap[msg.cmdId] as Action<ProtobufMsg>)?.Invoke(msg);
    }
	public static void ConnectServer() 
    {
        // The receive callback wraps index, cmdId and data in a ProtobufMsg and routes it through
        // onSocketData.
        socketClient.Connect(hostIp, hostPort, OnConnectRs, (index, cmdId, data) => onSocketData(new ProtobufMsg(index, cmdId, data)));
	}
 
	static void OnConnectRs(string cType)
	{
        Debug.Log("连接返回" + cType);
        // The result string is handled once, 0.2 seconds later, inside a Timers callback rather
        // than immediately.
        Timers.inst.Add(0.2f, 1, (object param) =>
        {
            if (cType == "onConnect")
            {
                GetDataTimer = TimeHelp.GetTimeStampSecond();
                reCount = 0;
                // msgIndex is reset on every connect, so the first SendData afterwards sends index
                // 2.
                msgIndex = 1;

                isCount = true;
                UnityEngine.Debug.Log("连接socket成功");
                EventMgr.DispatchEvent(cType);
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
            { }
            else if (cType.IndexOf("error_") >= 0)
            {
                // Errors trigger a reconnect only while isCount is set. After Close has cleared
                // it, error results are ignored.
                if (isCount)
                { //当前是游戏状态下，我们才会去重连
                    SetReconnectionTimer();
                }
            }
        }
        );


    }
 
 
    static void OnDataRs(byte[] data)
    {
        GetDataTimer = TimeHelp.GetTimeStampSecond();
        isSendTimer = false;
        if (data.Length >= 8)
        {
            readPacket(data);
        }
    }

    private static void readPacket(byte[] data)
    {
    }

    public static bool IsOpen()
	{
		return socketClient.IsOpen();
	}
 
public static void SendMsg(int cmd, object msg,bool showWait= false)
    {

    }
 
    static short msgIndex = 0;
    /// <summary>
    /// Frame layout: a 2-byte short index, a 4-byte cmd, a 4-byte payload length, then the payload,
    /// all in BitConverter's host byte order. A 3-byte payload gives a 13-byte buffer whose length
    /// field is 3. The short index wraps to -32768 after 32767.
    /// </summary>
    public static void SendData(int cmd,byte[] data, bool showWait = false)
    {
        msgIndex++;
        int packSize = data.Length;
        byte[] bIndex = BitConverter.GetBytes(msgIndex);
        byte[] bCmd = BitConverter.GetBytes(cmd);
		byte[] bPackSize = BitConverter.GetBytes(packSize);
        bIndex = bIndex.Concat(bCmd).ToArray();//加上cmd
        bIndex = bIndex.Concat(bPackSize).ToArray();//加上cmd长度
        bIndex = bIndex.Concat(data).ToArray();//加上长度
        byte[] buffer = bIndex;

        socketClient.SendData(buffer);

    }
     
 
    public static void OnDestroy()
    {
        Close();
    }
 
    //游戏主循环
    public static void Update()
    {
        if (socketClient == null) { return; }
        socketClient.ExtendsRecvFun();
    }


    //统计重连
    private static void TimerUpdate(object obj)
    {
        if (socketClient == null) { return; }
        int nowTimer = TimeHelp.GetTimeStampSecond();

        if (reCount == 0)
        {

            //是否已经连接成功
            if (isCount)
            {
                // Example: with data last received at t=0, the tick at t=11 resets the clock to 11
                // and sends a heartbeat. If nothing arrives by t=22, the connection is closed and
                // a reconnect window starts.
                int getTime = nowTimer - GetDataTimer;
                if (isSendTimer && getTime > heartTimer)
                {

                    //超时    发送过包没有收到反馈
                    Close();
                    SetReconnectionTimer();
                    isSendTimer = false;
                }
                else if (!isSendTimer && getTime > heartTimer)
                {
                    //另外一个时间第一次查询
                    GetDataTimer = nowTimer;
                    isSendTimer = true;
                    SendHeartREQ();
                }
            }
        }
        else
        {
            //重练连接入 15秒退出连接
            if (nowTimer - reCount >= 15)
            {
                reconnectionError();
                reCount = 0;
                UIMgr.CloseModalWait();

            }
            else
            {
                if ((nowTimer - reCount) % 5 == 0)
                {
                    reconnection();
                }
            }

        }
    }

    static void SendHeartREQ()
    {
        //心跳数据发送数据      
    }

    public static void SetReconnectionTimer()
    {
        // Only the first failure sets the start time, so repeated failures inside one window do
        // not extend it past 15 seconds.
        if (reCount == 0)
        {
            reCount = TimeHelp.GetTimeStampSecond();
        }
		
        UIMgr.ShowModalWait("连接服务器……");
	}

    private static void reconnection()
    {
        DebugKit.Log("重连");
        if (socketClient == null) { return; }
        socketClient.Reconnection();
    }

    private static void reconnectionError()
    {
        DebugKit.Log("重连出错");
        UIMgr.CloseModalWait();
        //关闭连接，弹窗退出游戏
        EventMgr.DispatchEvent("reconnectionError");
    }

    public static void Close()
    {
        // Clearing isCount stops the heartbeat checks and makes later error results skip
        // reconnection.
        isCount = false;
        DebugKit.Log("close()");
        if (socketClient != null)
        {
            socketClient.Close();
        }
    }

    //自定消费监听
    static Hashtable m_FuncMap = new Hashtable();
    /// <summary>
    /// 注册监听
    /// </summary>
    /// <param name="nMsgid"></param>
    /// <param name="func"></param>
    public static void AddEventListener(int nMsgId, Action<ProtobufMsg> func)
    {
        // Only one handler is kept per id, so a later registration replaces the earlier one.
        m_FuncMap[nMsgId] = func;
    }
 
    /// <summary>
    /// 卸载监听
    /// </summary>
    /// <param name="nMsgId">可以为Action的枚举类型</param>
    /// <param name="func">可选参数:不参与判断，对应Key的监听都会移除</param>
    public static void RemoveEventListener(int nMsgId, Action<ProtobufMsg> func = null)
    {
        // The whole entry for the id is removed whatever func is passed.
        if (m_FuncMap.ContainsKey(nMsgId))
        {
            m_FuncMap.Remove(nMsgId);
        }
    }
}
