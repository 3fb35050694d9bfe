/*
 * Declares ChuPai, which takes a seat number, four GameObjects and a completion callback.
 */
using UnityEngine;



public class PaiAnim
{
    public static void ChuPai(int seat, GameObject targe, GameObject benTarge, GameObject endTarge1, GameObject endbenTarge2, System.Action endFun)
    {
      
    }
}
