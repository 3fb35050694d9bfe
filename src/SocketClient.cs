/*
 * Raw TCP client that resolves a host, connects with a three-second wait and reads on a background
 * thread. Received bytes go through readPacket, which splits them into frames with a 10-byte
 * big-endian header and queues each message; ExtendsRecvFun later drains that queue on the
 * caller's thread into the data callback given to Connect. Connection events reach the status
 * callback as strings ("onConnect", "onTimerOut", "onConnectFailure", "onClose", "error_" plus a
 * code), some directly and some 0.5 s later through FairyGUI timers. The WebSocket handlers feed
 * the same parser, and m_RecvLocker guards the partial-frame buffer and the queue that both
 * threads touch.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System;
using System.Threading;
using System.Timers;
using System.Collections.Generic;
using YLWebSocket;

public class SocketClient
{

    public string WebWs = "wss://";
    public string Websocket = "/websocket";

    private Socket m_socket;
    private WebSocket m_webScoket;
    /// <summary>
    /// 接收的数据缓冲区
    /// </summary>
   
    private byte[] receiveBytes;

    /// <summary>
    /// 接口返回做
    /// </summary>
    private System.Action<string> OnRsFun;

    /// <summary>
    /// 接口返回做
    /// </summary>
    private System.Action<int, int, byte[]> OnDataFun;

    /// <summary>
    /// 记录IP
    /// </summary>
    private string cHost;

    /// <summary>
    /// 记录端口
    /// </summary>
    private int cPort;

    /// <summary>
    /// 线程，用于循环接收数据
    /// </summary>
    private Thread ReceiveThread;
    /// <summary>
    /// 最大一个协议的长度1048576
    /// </summary>
    public static int maxDataSize = 1048576;
    /// <summary>
    /// readPacket uses the larger of this and the 10-byte header length, so at least 10 bytes must
    /// be present before a frame is parsed.
    /// </summary>
    public int minDataSize = 8;

    /// <summary>
    /// Parsed messages waiting for ExtendsRecvFun, oldest first; filled by the receive thread and
    /// cleared on Close or any receive error.
    /// </summary>
    private List<ProtobufMsg> m_RecvBuffQueue = new List<ProtobufMsg>();
    //线程锁  
    private object m_RecvLocker = new object();

    /// <summary>
    /// Bytes of an incomplete frame, kept until the next chunk arrives and is appended to them.
    /// </summary>
    private byte[] cDataBuff;

    public static SocketClient GetSocket()
    {
        // Creates a new client on every call; no instance is shared.
        return new SocketClient();
    }

    /// <summary>
    /// Maximum number of queued messages ExtendsRecvFun dispatches per call.
    /// </summary>
    public int exeIndex = 2;

    // Use this for initialization
    public SocketClient ()
    {
        // The receive buffer is allocated once at maxDataSize (1 MiB) and reused for every Receive
        // call.
        receiveBytes = new byte[maxDataSize];
    }

    //发信息
    public bool SendData(byte[] data)
    {
        if (m_socket != null)
        {
            if (m_socket.Connected)
            {
                try
                {
                    // Blocking send. Any exception closes the connection, which reports "onClose",
                    // and the method returns false. It also returns false without sending when
                    // there is no connected socket.
                    m_socket.Send(data);
                    return true;
                }
                catch (Exception err)
                {
                    Debug.Log("发送出错：" + err);
                    Close();
                }
            }
        }

        return false;
    }


    /// <summary>  
    /// 连接至服务器  
    /// 失败及成功会返回相应的提示信息  
    /// 连接成功后会立即接收数据  
    /// </summary>  
    public void Connect(string strHost,int nPort,System.Action<string> rsFun,System.Action<int, int, byte[]> dataFun)
    {
        // Callbacks are stored before the old socket is closed, so the "onClose" from that Close
        // already reaches the new status callback.
        OnRsFun = rsFun;
        OnDataFun = dataFun;
        //数据初始化
        cHost = strHost;
        cPort = nPort;
        if (this.m_socket != null)
        {
            Close();
        }
        //将IP地址和端口号绑定到网络节点point上  
        IPEndPoint point = null;
        string[] strIPS = strHost.Split('.');
        bool isDomain = true;
        if (strIPS.Length > 3)
        {
            int isNum = 0;
            int.TryParse(strIPS[strIPS.Length - 1], out isNum);
            if (isNum > 0)
            {
                isDomain = false;
            }
        }
        //域名
        bool isIPv6 = false;
        if (strHost.IndexOf("www") != -1 || strHost.IndexOf(".c") != -1 || isDomain)
        {
            try
            {
                IPHostEntry IpHost = Dns.GetHostEntry(strHost);
                // The endpoint uses the first resolved address. The socket is created for IPv6
                // when any resolved address is IPv6, and for IPv4 otherwise.
                point = new IPEndPoint(IpHost.AddressList[0], nPort);
                for (int i = 0; i < IpHost.AddressList.Length; i++)
                {
                    if (IpHost.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        Debug.Log(IpHost.AddressList[i].ToString());
                    }
                    else if (IpHost.AddressList[i].AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        Debug.Log(IpHost.AddressList[i].ToString());
                        isIPv6 = true;
                    }
                }
            }
            catch (Exception err)
            {
                Debug.Log("获取wwwIP出错:" + err.Message);
                // A failed lookup is reported as "onTimerOut" 0.5 s later, and no socket is
                // created.
                FairyGUI.Timers.inst.Add(0.5f, 1, delegate (object param) {
                    ConnectrRs("onTimerOut");
                });
                return;
            }
        }
        else
        {
            point = new IPEndPoint(IPAddress.Parse(strHost), nPort);
        }

        if (isIPv6)
        {
            Debug.Log("IPV6:");
            //ipv6
            m_socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
        }
        else {
            Debug.Log("IPV4:");
            //ipv4
            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }
        //尝试连接此节点  
        if (!m_socket.BeginConnect(point, new AsyncCallback(OnConnected), m_socket).AsyncWaitHandle.WaitOne(3000, true))
        {
            // BeginConnect is waited on for up to 3000 ms on the calling thread. When it does not
            // finish in time, "onTimerOut" is reported and no receive thread is started.
            Debug.Log("连接超时");
            ConnectrRs("onTimerOut");    
            return;
        }

        
        // Only one receive thread runs at a time: a previous one is aborted before a new one
        // starts reading from this socket.
        if(this.ReceiveThread != null)
        {
            this.ReceiveThread.Abort();
            this.ReceiveThread = null;
        }

        this.ReceiveThread = new Thread(new ParameterizedThreadStart(ReceiveSorket));
        this.ReceiveThread.IsBackground = true;
        this.ReceiveThread.Start(m_socket);

        // These results are reported synchronously, inside the Connect call.
        if (m_socket.Connected)
        {
            ConnectrRs("onConnect");
        }
        else
        {
            ConnectrRs("onConnectFailure");
        }
    }

    //重新连接
    public void Reconnection()
    {
        // Reconnects with the host, port and callbacks from the last Connect call, and does
        // nothing while the socket is still connected.
        if (m_socket == null)
        {
            Connect(cHost, cPort, OnRsFun, OnDataFun);
            return;
        }
        if (m_socket.Connected)
        {
            return;
        }
        Connect(cHost, cPort, OnRsFun, OnDataFun);
    }

    /// <summary>  
    /// 连接成功后的回调函数。  
    /// </summary>  
    /// <param name="result"></param>  
    void OnConnected(object result = null)
    {
        Debug.Log(result);
    }

    public void OnWebConnected()
    {
        // Connecting counts as success as well as Connected. The partial-frame buffer is dropped
        // so old bytes are not joined to the new stream.
        if ((m_webScoket != null && m_webScoket.state == WebSocket.State.Connected) || (m_webScoket != null && m_webScoket.state == WebSocket.State.Connecting))
        {
            cDataBuff = null;
            ConnectrRs("onConnect");
        }else {
            ConnectrRs("onConnectFailure");
        }
    }

    public void CheakWebConnected(object data = null)
    {
        OnWebConnected();
    }

    public void OnWebClosed()
    {

        // Unhooks the handlers before reporting "onClose".
        m_webScoket.onConnected -= OnWebConnected;
        m_webScoket.onClosed -= OnWebClosed;
        m_webScoket.onReceived -= OnReceived;
        ConnectrRs("onClose");
    }

    public void ConnectrRs(string type)
    {
        if (this.OnRsFun != null)
        {
            OnRsFun(type);
        }
    }

    public void OnReceived(byte[] rsData)
    {
        if (m_webScoket == null || m_webScoket.state != WebSocket.State.Connected)
        {
            return;
        }
        try
        {
            if (rsData == null)
            {
                return;
            }
            // Chunks shorter than 3 bytes are dropped rather than buffered; parse errors are
            // logged and the connection stays as it is.
            if (rsData.Length < 3)
            {
                return;
            }
            lock (m_RecvLocker)
            {
                readPacket(rsData);
            }
        }
        catch (Exception err)
        {
            Debug.LogError("执行数据出错" + err);
        }
    }

    /// <summary>  
    /// 收到数据  
    /// </summary>  
    /// <param name="t_socket"></param>  
    private void ReceiveSorket(object t_socket)
    {
        // Ends on a closed socket, a zero-byte read, a bad frame or any exception. A zero-byte read
        // (the server closed the connection) or a bad frame closes the socket and is reported as
        // "onClose", a SocketException as "error_" plus its code, each 0.5 s later.
        while (true)
        {
            if (t_socket == null)
            {
                break;
            }

            Socket m_clientSocket = t_socket as Socket;
            if (m_clientSocket == null)
            {
                break;
            }
            if (!m_clientSocket.Connected)
            {
                break;
            }

            try
            {
                byte[] rsByte = null;
                //通过clientSocket接收数据  
                int revNum = m_clientSocket.Receive(receiveBytes);

                if (revNum <= 0)
                {
                    m_clientSocket.Close();
                    FairyGUI.Timers.inst.Add(0.5f, 1, delegate (object param) {
                        ConnectrRs("onClose");
                    });
                    break;
                }
                if (rsByte == null)
                {
                    rsByte = new byte[revNum];
                    Array.Copy(this.receiveBytes, 0, rsByte, 0, revNum);
                }

                try {

                    lock (m_RecvLocker)
                    {
                        readPacket(rsByte);
                    }
                }
                catch (Exception err) {
                    Debug.LogWarning("解包出错" + err);
                    // A parse error drops the partial frame and the queued messages, closes the
                    // socket and ends this thread.
                    lock (m_RecvLocker)
                    {
                        cDataBuff = null;
                        m_RecvBuffQueue.Clear();
                    }
                    m_clientSocket.Close();
                    FairyGUI.Timers.inst.Add(0.5f, 1, delegate (object param) {
                        ConnectrRs("onClose");
                    });
                    break;
                }

            }
            catch (Exception err)
            {
                string strError = "";
                if (err.GetType() != null)
                {
                    strError = err.GetType().ToString();
                }
               
                // Only a SocketException is reported to the status callback. The
                // ThreadAbortException raised by Abort in Close or Connect, and any other error,
                // is only logged.
                if(err is SocketException)
                {
                    Debug.LogWarning("执行数据出错" + err);
                    SocketException socketException = err as SocketException;
                    if (socketException != null)
                    {
                        Debug.LogWarning("执行数据出错_" + socketException.ErrorCode.ToString());
                        FairyGUI.Timers.inst.Add(0.5f, 1, delegate (object param) {
                            ConnectrRs("error_" + socketException.ErrorCode.ToString());
                        });
                    }
                }else if (strError == "System.Threading.ThreadAbortException")
                {
                    Debug.Log("线程被关闭" + err);
                }
                else
                {
                    Debug.LogWarning("网络出错" + err);
                }
                // Every error path drops the partial frame and the queued messages, then stops the
                // loop.
                lock (m_RecvLocker)
                {
                    cDataBuff = null;
                    m_RecvBuffQueue.Clear();
                }
                break;
            }
        }
    }

    public void ExtendsRecvFun() {
        for (int exeIndex = 0; exeIndex < this.exeIndex; exeIndex++)
        {
            ProtobufMsg curData = null;
            // The lock is held while the callback runs, so readPacket on the receive thread waits
            // for each handler to finish.
            lock (m_RecvLocker)
            {
                if (this.m_RecvBuffQueue.Count > 0)
                {
                    curData = this.m_RecvBuffQueue[0];
                    this.m_RecvBuffQueue.RemoveAt(0);
                }
                if (curData != null)
                {
                    // With IsExceptionLog set, a handler's exception is passed to OnExceptionFun
                    // and the loop continues. Otherwise it propagates to the caller, and the
                    // remaining messages wait for the next call.
                    if (BaseFramework.AppConst.IsExceptionLog)
                    {
                        try
                        {
                            this.OnDataFun(curData.index, curData.cmdId, curData.data);
                        }
                        catch (System.Exception err)
                        {
                            BaseFramework.AppView.OnExceptionFun(err.Message);
                        }
                    }
                    else
                    {
                        this.OnDataFun(curData.index, curData.cmdId, curData.data);
                    }
                }
            }
        }
    }
    
    

    private void readPacket(byte[] newData)
    {
        byte[] checkData = null;
        // New bytes are appended to any leftover incomplete frame. Callers hold m_RecvLocker, as
        // this method changes cDataBuff and the queue.
        if (cDataBuff != null)
        {
            byte[] buffByte = new byte[cDataBuff.Length + newData.Length];
            Array.Copy(cDataBuff, 0, buffByte, 0, cDataBuff.Length);
            Array.Copy(newData, 0, buffByte, cDataBuff.Length, newData.Length);
            cDataBuff = null;
            checkData = buffByte;
        }
        else {
            checkData = newData;
        }
        if (checkData.Length < Math.Max(minDataSize, 10))
        {
            cDataBuff = checkData;
            return;
        }
           
        // Header: bytes 0–1 are the index, 2–5 the command id and 6–9 the body length. Each field
        // is reversed before BitConverter, so it is read as big-endian on a little-endian machine.
        byte[] idByte = new byte[2];
        Array.Copy(checkData, 0, idByte, 0, 2);
        Array.Reverse(idByte);

        byte[] cmdByte = new byte[4];
        Array.Copy(checkData, 2, cmdByte, 0, 4);
        Array.Reverse(cmdByte);

        byte[] lenByte = new byte[4];
        Array.Copy(checkData, 6, lenByte, 0, 4);
        Array.Reverse(lenByte);

        //转换协议数据
        var picoIndex = BitConverter.ToInt16(idByte, 0);
        var cmdId = BitConverter.ToInt32(cmdByte, 0);
        var dataLen = BitConverter.ToInt32(lenByte, 0);
        int allMsgLen = checkData.Length;

        // An out-of-range length throws. The receive thread then drops its buffers, closes the
        // socket and stops.
        if (dataLen < 0 || dataLen > maxDataSize)
        {
            cDataBuff = null;
            throw new InvalidDataException("协议长度错误:" + dataLen);
        }

        
        // A frame whose body has not fully arrived is kept whole, header included, and parsed
        // again once more bytes come.
        if (checkData.Length < (dataLen + 10))
        {
            cDataBuff = checkData;
            return;
        }

        // Frames with a command id of zero or less are consumed but not queued; a zero-length body
        // gives a message with null data.
        if (cmdId > 0)
        {
            ProtobufMsg temMsg = null;
            if (dataLen > 0)
            {
                byte[] data = new byte[dataLen];
                Array.Copy(checkData, 10, data, 0, dataLen);
                temMsg = new ProtobufMsg(picoIndex, cmdId, data);
            }
            else
            {
                temMsg = new ProtobufMsg(picoIndex, cmdId, null);
            }
            this.m_RecvBuffQueue.Add(temMsg);
        }

        // Bytes after this frame are parsed by recursion, one level per frame. Example: 25 bytes
        // whose first header says length 5 make a 15-byte frame. The remaining 10 bytes are parsed
        // next, and if their header says 20 they wait in cDataBuff.
        var nextMsgLen = allMsgLen - (10 + dataLen);
        if (nextMsgLen > 0)
        {
            byte[] nextData = new byte[nextMsgLen];
            Array.Copy(checkData, 10 + dataLen, nextData, 0, nextMsgLen);
            this.readPacket(nextData);
        }

    }

    /// <summary>  
    /// 关闭SOCKET连接.  
    /// </summary>  
    public void Close()
    {
        lock (m_RecvLocker)
        {
            cDataBuff = null;
            m_RecvBuffQueue.Clear();
        }
        if (m_socket != null)
        {
            // The receive thread is aborted before the socket is shut down and closed; a connected
            // socket first gets Shutdown and a 100 ms pause.
            if (ReceiveThread != null)
            {
                ReceiveThread.Abort();
                ReceiveThread = null;
            }
            if (m_socket.Connected)
            {
                m_socket.Shutdown(SocketShutdown.Both);
                System.Threading.Thread.Sleep(100);
            }
            m_socket.Close();
          
            m_socket = null;
        }
        // Reports "onClose" on every call, even when no socket was open.
        ConnectrRs("onClose");
    }

    /// <summary>  
    /// 获取当前连接状态  
    /// 视socket是否为空及是否已经连接  
    /// </summary>  
    /// <returns>true(正常)/false(异常)</returns>  
    public bool IsOpen()
    {
        // Socket.Connected reflects the last send or receive, so a peer that vanished may still
        // show as open until the next operation fails.
        if (m_socket == null || !m_socket.Connected)
        {
            return false;
        }
        
        return true;
    }
}
