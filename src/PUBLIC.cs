/*
 * Passes debug messages on to Unity's log, as plain entries or warnings.
 */
using UnityEngine;

public static class PUBLIC
{
    public static void OutDebug(object msg)
    {
        Debug.Log(msg);
    }

    public static void OutDebugWarning(object msg)
    {
        Debug.LogWarning(msg);
    }
}
