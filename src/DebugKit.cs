/*
 * Static wrappers that pass messages on to Debug.Log and Debug.LogError.
 */
using UnityEngine;

public class DebugKit
{
    public static void Log(object message)
    {
        Debug.Log(message);
    }

    public static void LogError(object message)
    {
        Debug.LogError(message);
    }
}
