using System;
using UnityEngine;

public class RandomUtil
{
    /// <summary>
    /// 随机一个数
    /// </summary>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    public static int GetRandom(int min, int max)
    {
        // max is exclusive: GetRandom(1, 7) returns 1 to 6.
        return UnityEngine.Random.Range(min, max);
    }
}
