/*
 * ProtobufMsg carries a message's sequence index, command id and payload bytes, with fields filled
 * by whichever constructor fits. ProtobufMgr keeps its own msgIndex and builds frames of index,
 * command, length and payload in the same layout as NetClientMgr.SendData.
 */
using System;
using System.Linq;
using System.Text;

public class ProtobufMsg
{
    public int cmdId;
    public byte[] data;
    public int index;

    /// <summary>
    /// NetClientMgr's receive path uses this three-argument form. The other constructors leave
    /// index, and in the one-argument form cmdId too, at 0.
    /// </summary>
    public ProtobufMsg(int index, int cmdId, byte[] data)
    {
        this.index = index;
        this.cmdId = cmdId;
        this.data = data;
    }
    public ProtobufMsg(int cmdId, byte[] data)
    {
        this.cmdId = cmdId;
        this.data = data;
    }
    public ProtobufMsg(byte[] data)
    {
        this.data = data;
    }
    public object GetMsg(object msgClass)
    {
       return null;
    }
}

public class ProtobufMgr
{
    //注册包解密
    public static void register(byte[] data) { }
    private static void readPacket(byte[] data)
    {
      
    }
    private static short msgIndex = 0;

    //发送消息
    public static void SendMsg(int cmd, object msg,bool showWait=false)
    {
      
    }
    public static void SendData(int cmd, byte[] data, bool showWait = false)
    {
        // This counter is separate from NetClientMgr's msgIndex. For example, a 4-byte payload
        // gives a frame of 2 + 4 + 4 + 4 = 14 bytes.
        msgIndex++;
        int packSize = data.Length; //只有消息的长度
        byte[] bIndex = BitConverter.GetBytes(msgIndex);
        byte[] bCmd = BitConverter.GetBytes(cmd);
        byte[] bPackSize = BitConverter.GetBytes(packSize);
        //加上cmd的长度
        bIndex = bIndex.Concat(bCmd).ToArray();//加上cmd
        bIndex = bIndex.Concat(bPackSize).ToArray();//加上cmd长度
        bIndex = bIndex.Concat(data).ToArray();//加上长度
        byte[] buffer = bIndex;

      
    }


    //encode消息
    public static void encode(string packName, object data)
    {
        UnityEngine.Debug.Log(data);
    }


    /// <summary>
    /// 根据消息名字找到消息类
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    public static object GetProtobufMsg( object msgClass, byte[] data)
    {
        return null;
    }
}
